/*
 * Unit tests pin down installer rules: numeric version ordering, translation lookup and formatting
 * with their failure cases, and when the navigation store announces a page change. The translation
 * test changes the static language and restores it in a finally block.
 */
using System;
using Common;
using Installer.Core;
using Installer.ViewModels;
using Xunit;

// Tests share the registry, the install folder and TranslationHandler's static language.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// A shorter version ranks below one with an extra nonzero part, and 7.10 beats 7.9, so the
        /// parts compare as numbers, not as text.
        /// </summary>
        [Theory]
        [InlineData("7.1.2.1", "7.1.2.1", 0)]
        [InlineData("7.0.9.9", "7.1.2.1", -1)]
        [InlineData("7.10.0.0", "7.9.0.0", 1)]
        [InlineData("7.1", "7.1.0.1", -1)]
        [InlineData("7.1.0.1", "7.1", 1)]
        public void VersionCompare(string left, string right, int expected)
        {
            Assert.Equal(expected, new VersionClass(left).Compare(new VersionClass(right)));
        }

        [Fact]
        public void TranslationFallsBackAndFailsOnBadQueries()
        {
            try
            {
                TranslationHandler.SelectedLanguageCode = "fr-FR";
                Assert.Equal("fr-FR", TranslationHandler.SelectedLanguageCode);
                Assert.Equal("Version 7.1", TranslationHandler.GetStringAndFormat("Version_Label", "7.1"));

                // An unknown key must throw, carrying the not-found error code, instead of
                // returning text.
                TranslationHandlerException missing = Assert.Throws<TranslationHandlerException>(() => TranslationHandler.GetString("No_Such_Key"));
                Assert.Equal(ErrorCodes.ERROR_TRANSLATION_NOT_FOUND, missing.ErrorCode);

                Assert.Throws<FormatException>(() => TranslationHandler.GetStringAndFormat("Install_Error_Message", "0x1a"));
            }
            finally
            {
                TranslationHandler.SelectedLanguageCode = "en-US";
            }
        }

        [Fact]
        public void NavigationRaisesOnlyOnANewPage()
        {
            NavigationStore store = new NavigationStore();
            int raised = 0;
            store.CurrentViewModelChanged += () => raised++;
            BaseViewModel page = new BaseViewModel();

            store.CurrentPageViewModel = page;
            // Assigning the same instance again must not raise the event, so the count stays at
            // one.
            store.CurrentPageViewModel = page;
            Assert.Equal(1, raised);
            Assert.Same(page, store.CurrentPageViewModel);

            // A different instance counts as a new page, even though it has the same type.
            store.CurrentPageViewModel = new BaseViewModel();
            Assert.Equal(2, raised);
        }
    }
}
