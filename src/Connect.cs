/*
 * Declares the contracts for driving the code map: an interface to show, hide and focus one code
 * map, a controller service addressed per editor text view, a GUID-tagged marker interface used as
 * the service type, and the numeric command IDs. The controller service is the per-view entry
 * point, while its ShowInfo acts without any view.
 */
using System;
using System.Windows.Controls;
using SyvoRix.VELSAZA.Common;
using Microsoft.VisualStudio.Text.Editor;
using EnvDTE;
using EnvDTE80;
using SyvoRix.VELSAZA.CodeMap.Properties;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Outlining;
using Microsoft.VisualStudio.Utilities;
using CollectionView = System.Windows.Data.CollectionView;
using Microsoft.VisualStudio.Shell;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Ink;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SyvoRix.VELSAZA.CodeMap
{
    #region ICodeMapControl

    /// <summary>
    /// Operations on a single code map, taking no view argument, unlike the controller service
    /// below.
    /// </summary>
    internal interface ICodeMapControl
    {
        void Show();

        void Hide();

        void SetFocus();
    }
    #endregion //ICodeMapControl

    #region ICodeMapControllerService

    /// <summary>
    /// The fixed GUID gives the interface a stable COM identity; changing it breaks any caller that
    /// looks the interface up by that GUID.
    /// </summary>
    [Guid("D38E41FB-5EAE-4CD7-856F-98E025A95A6E")]
    public interface ICodeMapControllerService
    {
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "IWpfTextView is needed")]
        void Show(IWpfTextView textView);

        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "IWpfTextView is needed")]
        void Hide(IWpfTextView textView);

        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "IWpfTextView is needed")]
        void SetFocus(IWpfTextView textView);

        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "IWpfTextView is needed")]
        void ShowOptions(IWpfTextView textView);

        /// <summary>
        /// Unlike the other members, this takes no text view argument.
        /// </summary>
        void ShowInfo();
    }
    #endregion //ICodeMapControllerService

    #region SID_CodeMapControllerService

    /// <summary>The service type under which the package offers the ICodeMapControllerService.</summary>
    [Guid("6C1A5B3E-2D47-4F8A-9E0B-7D3C2A1F5E94")]
    public interface SID_CodeMapControllerService
    {
    }
    #endregion //SID_CodeMapControllerService

    #region CmdIDs
    /// <summary>Command IDs.</summary>
    static class CmdIDs
    {
        /// <summary>
        /// Both IDs are plain ints and must stay distinct so a command handler can tell them apart.
        /// </summary>
        public const int cmdidShowCodeMap = 0x0100;
        public const int cmdidCustomizeCodeMap = 0x0110;
    }
    #endregion //CmdIDs

}
