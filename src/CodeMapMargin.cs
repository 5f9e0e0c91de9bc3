/*
 * Wraps a CodeMapPresenter as an editor margin. The constructor gives the presenter the file's
 * code model and then stores the margin in the view's property bag. After that, the
 * ICodeMapControl calls and the margin properties all forward to that presenter. Each forwarding
 * call catches and logs exceptions, so a presenter failure does not escape into the editor. The
 * margin answers name lookups only for the name it was created with.
 */
using System;
using System.Windows;
using EnvDTE;
using Microsoft.VisualStudio.Text.Editor;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap
{
    #region CodeMapMargin
    /// <summary>
    /// The code map margin of a C# or VB document view; stored in the view's properties under "CodeMap877".
    /// </summary>
    internal sealed class CodeMapMargin : IWpfTextViewMargin, ICodeMapControl
    {
        /// <summary>
        /// The names the code map margins are exported under.
        /// </summary>
        internal const string LeftMarginName = "SyvoRixCodeMapLeftMargin";
        internal const string RightMarginName = "SyvoRixCodeMapRightMargin";

        /// <summary>
        /// All behaviour is delegated to this presenter; the margin itself only adds exception
        /// logging around each call.
        /// </summary>
        private readonly CodeMapPresenter _presenter;
        /// <summary>
        /// Either LeftMarginName or RightMarginName, depending on which provider built the margin;
        /// GetTextViewMargin compares against it.
        /// </summary>
        private readonly string _marginName;

        //=========================================================================================
        public CodeMapMargin(IWpfTextViewHost wpfTextViewHost, CodeMapPresenter presenter, FileCodeModel fcm, string marginName)
        //=========================================================================================
        {
            _presenter = presenter;
            _marginName = marginName;
            // Initialize runs before the property is stored, so if it throws, the margin still
            // exists but is not registered under "CodeMap877". The exception is only logged.
            try
            {
                _presenter.Initialize(fcm);
                // The indexer replaces any earlier entry under this key, so the last margin
                // constructed for a view is the one found there.
                wpfTextViewHost.TextView.Properties["CodeMap877"] = this;
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        #region ICodeMapControl

        //=========================================================================================
        public void Show()
        //=========================================================================================
        {
            try
            {
                _presenter.ForceMakeVisible();
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        //=========================================================================================
        public void Hide()
        //=========================================================================================
        {
            try
            {
                // Hiding asks the presenter to minimize; the margin stays in the view and keeps
                // reporting the presenter's visual and width.
                _presenter.Minimize();
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        //=========================================================================================
        public void SetFocus()
        //=========================================================================================
        {
            try
            {
                _presenter.SetFocus();
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }
        #endregion

        //=========================================================================================
        public void ShowOptions()
        //=========================================================================================
        {
            try
            {
                _presenter.ShowOptions();
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        #region IWpfTextViewMargin

        public FrameworkElement VisualElement
        {
            get { return _presenter.VisualElement; }
        }

        /// <summary>
        /// Read from the presenter on every query, so a width change shows up the next time the
        /// editor asks for the margin size.
        /// </summary>
        public double MarginSize
        {
            get { return _presenter.Width; }
        }

        public bool Enabled
        {
            // Always true: whether a map is wanted for this view is decided once, in the provider,
            // before the margin is created.
            get { return true; }
        }

        //=========================================================================================
        public ITextViewMargin GetTextViewMargin(string marginName)
        //=========================================================================================
        {
            // The match ignores case, so "syvorixcodemapleftmargin" finds the left margin. Any
            // other name, null included, returns null.
            return string.Equals(marginName, _marginName, StringComparison.OrdinalIgnoreCase) ? this : null;
        }

        /// <summary>
        /// Empty: nothing is released here, and the presenter is not disposed by the margin.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
    #endregion
}
