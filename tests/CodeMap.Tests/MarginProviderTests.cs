using System.Runtime.Serialization;
using Microsoft.Win32;
using SyvoRix.VELSAZA.CodeMap;
using SyvoRix.VELSAZA.CodeMap.Properties;
using Xunit;

namespace CodeMap.Tests
{
    /// <summary>The code map providers' gates: language, side and maximum line count (default options).</summary>
    [Collection("Registry")]
    public class MarginProviderTests
    {
        [Fact]
        public void CodeMapIsCreatedOnlyForCSharpAndVBOnTheChosenSideWithinTheLineLimit()
        {
            // OptionsManager's constructor lists WPF fonts (absent under Mono): create its key as it does, and skip the rest.
            Registry.CurrentUser.CreateSubKey(Resources.regkey).Close();
            // The key was created empty, so LoadOption returns the default limit.
            OptionsManager options = (OptionsManager)FormatterServices.GetUninitializedObject(typeof(OptionsManager));
            int maxLineCount = (int)options.LoadOption(OptionKind.MaxLineCount);

            Assert.True(CodeMapMarginProvider.IsWanted("CSharp", 10, OptionsManager.SideKind.Left, options));
            // The limit is inclusive: a file of exactly maxLineCount lines is accepted, and one
            // more line is refused.
            Assert.True(CodeMapMarginProvider.IsWanted("Basic", maxLineCount, OptionsManager.SideKind.Left, options));
            Assert.False(CodeMapMarginProvider.IsWanted("XML", 10, OptionsManager.SideKind.Left, options));
            // With default options, only the left side is accepted.
            Assert.False(CodeMapMarginProvider.IsWanted("CSharp", 10, OptionsManager.SideKind.Right, options));
            Assert.False(CodeMapMarginProvider.IsWanted("CSharp", maxLineCount + 1, OptionsManager.SideKind.Left, options));
        }
    }
}
