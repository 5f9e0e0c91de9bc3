#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Windows.Controls;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.ComponentModelHost;
using Support = SyvoRix.VELSAZA.Common.Support;
using Xout = SyvoRix.VELSAZA.Common.Xout;
using Microsoft.VisualStudio.Text.Operations;
using System.ComponentModel.Composition;

#endregion

namespace SyvoRix.VELSAZA.CodeMap
{
    /// <summary>
    /// Guids.cs
    /// </summary>
    //===================================================================================================================
    static class Guids
    //===================================================================================================================
    {
        /// <summary>
        /// Attribute arguments must be compile-time constants, so the package GUID is kept as a
        /// const string for the Guid attribute on the package class.
        /// </summary>
        public const string guidCodeMapPkgString = "A8A29A00-99E4-4756-9A43-D7DD8CDD53C6";
        /// <summary>
        /// A command is identified by this set GUID together with a CmdIDs value. A callback is
        /// reached only when both match the command defined in the menu resource.
        /// </summary>
        public const string guidVelsaZaCmdSetString = "70052096-E95E-4FAA-8BA8-DE1B0EB21B62";

        public static readonly Guid guidVelsaZaCmdSet = new Guid(guidVelsaZaCmdSetString);
    };

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the 
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </remarks>
    //===================================================================================================================
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [Guid(Guids.guidCodeMapPkgString)]
    [InstalledProductRegistration("VelsaZa Code Map Package", "VelsaZa Code Map Package", "1.0")]
    [ProvideService(typeof(SID_CodeMapControllerService), ServiceName = "VelsaZa Code Map Controller Service")]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    //===================================================================================================================
    public sealed class VelsaZaCodeMapPackage : Package
    //===================================================================================================================
    {
        #region ctor
        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        //===================================================================================================================
        public VelsaZaCodeMapPackage()
        //===================================================================================================================
        {

        }
        #endregion

        #region overridden Package Implementation
        #region Package Members
        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        //===================================================================================================================
        protected override void Initialize()
        //===================================================================================================================
        {
            // The base initialization runs before any GetService call below.
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            try
            {
                // If the menu service is missing, only the two command registrations are skipped.
                // The menu purge and the controller service still run.
                OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
                if (mcs != null)
                {
                    // Show - VelsaZa main menu
                    CommandID menuCommandID = new CommandID(Guids.guidVelsaZaCmdSet, CmdIDs.cmdidShowCodeMap);
                    OleMenuCommand menuItem = new OleMenuCommand(ShowMenuCommandCallback, menuCommandID);
                    mcs.AddCommand(menuItem);

                    // customize VelsaZa plugin
                    CommandID cmd = new CommandID(Guids.guidVelsaZaCmdSet, CmdIDs.cmdidCustomizeCodeMap);
                    OleMenuCommand cmdItem = new OleMenuCommand(CustomizeMenuCommandCallback, cmd);
                    mcs.AddCommand(cmdItem);
                }

                // purge the second instance of the VelsaZa menu item; had to do it this way 'cause there doesn't
                // seem to be any way to prevent it from being added to the bar....hmmm, searching
                DTE dte = GetService(typeof(DTE)) as DTE;
                // From here on, any exception goes to the outer catch. The controller service
                // added further down is then never offered, and users of it get null.
                DTE2 dte2 = dte as DTE2;
                Microsoft.VisualStudio.CommandBars.CommandBars cbs =
                    dte2.CommandBars as Microsoft.VisualStudio.CommandBars.CommandBars;
                CommandBar cbMain = cbs.ActiveMenuBar;
                List<CommandBarControl> cmdCandidates = new List<CommandBarControl>();
                // Set when a "VelsaZa" menu already carries the tag, so a repeated Initialize in
                // the same session deletes nothing.
                bool bAlreadyProcessed = false;
                foreach (CommandBarControl cbc in cbMain.Controls)
                {
                    // The comparison is exact and case-sensitive, so a caption written with an
                    // access-key ampersand does not match.
                    if (cbc.Caption.Equals("VelsaZa"))
                    {
                        if (cbc.Tag == "processed")
                        {
                            bAlreadyProcessed = true;
                            break;
                        }
                        else
                        {
                            // The tag stays on the control, so a later pass through this loop sees
                            // it and stops.
                            cbc.Tag = "processed";
                            cmdCandidates.Add(cbc);
                        }
                    }
                }
                if (!bAlreadyProcessed)
                {
                    // Starts at 1, so the first matching menu is kept. For example, three matches
                    // leave index 0 and delete indices 1 and 2.
                    for (int i = 1; i < cmdCandidates.Count; ++i)
                    {
                        // Type.Missing leaves the optional COM argument of Delete at its default.
                        cmdCandidates[i].Delete(Type.Missing);
                    }
                }

                // instantiate and offer code map controller service
                CodeMapControllerService codeMapControllerService = new CodeMapControllerService();
                if (codeMapControllerService != null)
                {
                    ((IServiceContainer)this).AddService(typeof(SID_CodeMapControllerService), codeMapControllerService, true);
                }
                else
                {
                    Xout.LogInf("Registrar.Initialize - codeMapControllerService is null");
                }
            }
            catch (Exception e)
            {
                // A failure is only logged, so the package still loads. Commands added before the
                // failure stay registered.
                Xout.LogExc(e);
            }
        }
        #endregion
        #endregion

        #region private methods
        /// <summary>
        /// This function is the callback used to handle menu option.
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="args"></param>
        //=========================================================================================
        private void ShowMenuCommandCallback(object caller, EventArgs args)
        //=========================================================================================
        {
            // check if this view type is supported
            IWpfTextView textView = _GetWpfTextView();
            // Null when no view is active or it cannot be turned into a WPF view. Either way, the
            // info dialog is shown instead of a map.
            if (textView != null)
            {
                ICodeMapControllerService cmcService = _GetControllerService();
                if (cmcService != null)
                {
                    // Show and SetFocus share one try, so if Show throws, SetFocus is skipped and
                    // the only trace is the log entry.
                    try
                    {
                        cmcService.Show(textView);
                        cmcService.SetFocus(textView);
                    }
                    catch (Exception e)
                    {
                        Xout.LogExc("Exception in Show or SetFocus", e);
                    }
                }
            }
            else
            {
                // no code document active
                FInfo fi = new FInfo();
                fi.ShowDialog();
            }
        }

        /// <summary>
        /// Option to access the code map options without having an active code map
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="args"></param>
        //=========================================================================================
        private void CustomizeMenuCommandCallback(object caller, EventArgs args)
        //=========================================================================================
        {
            // check if this view type is supported
            IWpfTextView textView = _GetWpfTextView();
            // Unlike the show command, a missing code document is reported here with a message box
            // rather than the info dialog.
            if (textView != null)
            {
                ICodeMapControllerService cmcService = _GetControllerService();
                if (cmcService != null)
                {
                    try
                    {
                        cmcService.ShowOptions(textView);
                    }
                    catch (Exception e)
                    {
                        Xout.LogExc("Exception in ShowOptions", e);
                    }
                }
            }
            else
            {
                MessageBox.Show("No code document currently active. Please open or switch to a supported code document and try again.",
                    "VelsaZa Code Map", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Obtains an instance of our code map controller service for showing the code map
        /// and for giving focus to the code map when it is shown.
        /// </summary>
        /// <returns></returns>
        //=====================================================================================
        private ICodeMapControllerService _GetControllerService()
        //=====================================================================================
        {
            // Exceptions from GetService are swallowed, so a failed lookup and a missing service
            // both end up as null and get the same log entry.
            ICodeMapControllerService ret = null;
            try
            {
                // This resolves the service that Initialize added to the package's container.
                ret = GetService(typeof(SID_CodeMapControllerService)) as ICodeMapControllerService;
            }
            catch
            {
            }
            if (ret == null)
            {
                // Both menu callbacks use this helper, so the text names ShowMenuCommandCallback
                // even when the customize command called it.
                Xout.LogExc("Null ICodeMapControllerService in VelsaZaCodeMapPackage.ShowMenuCommandCallback", null);
            }

            return ret;
        }

        /// <summary>
        /// Obtains the active WpfTextView from the IVsTextView obtained from the IVsTextManager service.
        /// </summary>
        /// <returns></returns>
        //============================================================================================
        private IWpfTextView _GetWpfTextView()
        //============================================================================================
        {
            // right click menu option generated call
            IVsTextManager textManager = GetService(typeof(VsTextManagerClass)) as IVsTextManager;
            if (textManager == null)
            {
                Xout.LogExc("Null IVsTextManager in VelsaZaCodeMapPackage.ShowMenuCommandCallback", null);
                return null;
            }

            IVsTextView vTextView = null;
            IWpfTextView textView = null;
            // A first argument of 1 asks only for a view that has focus, and a null buffer accepts
            // any buffer. The returned HRESULT is not checked; the out view is tested instead.
            textManager.GetActiveView(1, null, out vTextView);
            if (vTextView != null)
            {
                try
                {
                    // A conversion failure gives null, the same result as having no active view.
                    textView = Support.GetWpfTextView(vTextView);
                }
                catch
                {
                }
            }

            return textView;
        }
        #endregion
    }
}
