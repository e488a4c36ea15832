/* Stand-in for kernel32's GetUserDefaultLocaleName: the locale comes from LANG
   (de_DE.UTF-8 gives de-DE). Loaded into Mono with LD_PRELOAD. */
#include <stdlib.h>
#include <string.h>

int GetUserDefaultLocaleName(char *name, int size)
{
    const char *lang = getenv("LANG");
    int n = 0;
    if (lang == NULL || size <= 0)
        return 0;
    while (lang[n] != '\0' && lang[n] != '.' && lang[n] != '@' && n < size - 1) {
        name[n] = lang[n] == '_' ? '-' : lang[n];
        n++;
    }
    name[n] = '\0';
    return n > 0 ? n + 1 : 0;
}
