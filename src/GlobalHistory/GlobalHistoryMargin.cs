using System;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using SyvoRix.VELSAZA.Common;
using Microsoft.VisualStudio.Utilities;

namespace SyvoRix.VELSAZA.CodeMap.GlobalHistory
{
	/// <summary>
	/// The margin of the view
	/// </summary>
	internal class GlobalHistoryMargin : IWpfTextViewMargin
	{
		#region Variables and Constructor

		/// <summary>
		/// the view presenter
		/// </summary>
		private GlobalHistoryPresenter _globalHistoryPresenter;

		/// <summary>
		/// The wpf text view host
		/// </summary>
		private IWpfTextViewHost _wpfTextViewHost;

		/// <summary>
		/// the text buffer
		/// </summary>
		private ITextBuffer _textBuffer;


		/// <summary>
		/// Initializes a new instance of the <see cref="GlobalHistoryMargin" /> class.
		/// </summary>
		/// <param name="wpfTextViewHost">The WPF text view host.</param>
		/// <param name="dataStoreManager">The data store manager.</param>
		/// <param name="items">The items.</param>
		/// <param name="optionsManager">The options manager.</param>
		public GlobalHistoryMargin(IWpfTextViewHost wpfTextViewHost, ProjectRepository<ProjectData> dataStoreManager, ObservableCollection<GlobalHistoryItem> items, OptionsManager optionsManager)
		{
			// Any failure leaves the margin without a presenter, and the VisualElement and
			// MarginSize getters then return null and 0.
			try
			{
				// With no host, no Closed handler is attached and the margin stays empty.
				if (wpfTextViewHost == null)
					return;

				_wpfTextViewHost = wpfTextViewHost;

				// Store _textBuffer now as we cannot rely on _wpfTextViewHost.TextView.TextBuffer later on
				// (will raise a NullException in method "_wpfTextViewHost_Closed()")!!!
				try
				{
					_textBuffer = _wpfTextViewHost.TextView.TextBuffer;
				}
				catch
				{
				}
				// Without a buffer no presenter is created, so VisualElement returns null and
				// MarginSize returns 0.
				if (_textBuffer == null)
					return;


				// Initialize margin layout
				_globalHistoryPresenter = new GlobalHistoryPresenter(dataStoreManager, _wpfTextViewHost.TextView, items, optionsManager);

				// Initialize margin events
				_ConnectEvents();
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}
		}

		#endregion Variables and Constructor


		#region Form Events and Methods

		/// <summary>
		/// Connects the events that we need.
		/// </summary>
		private void _ConnectEvents()
		{
			_wpfTextViewHost.Closed += _wpfTextViewHost_Closed;
		}

		/// <summary>
		/// Disconnects the events from the controls. Must be called before disposing of the form.
		/// </summary>
		private void _DisconnectEvents()
		{
			_wpfTextViewHost.Closed -= _wpfTextViewHost_Closed;
		}

		/// <summary>
		/// Handles the Closed event of the wpfTextViewHost control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		void _wpfTextViewHost_Closed(object sender, EventArgs e)
		{
			try
			{
				// Detaches first, so a later Closed event cannot reach the nulled fields.
				_DisconnectEvents();

				// After this, VisualElement returns null and MarginSize returns 0.
				// GetTextViewMargin returns null because its inner catch absorbs the null host.
				_globalHistoryPresenter = null;
				_wpfTextViewHost = null;
				_textBuffer = null;
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}
		}

		#endregion Form Events and Methods


		#region Implementation IWpfTextViewMargin

		// This method returns the right element to just after the Text View (left or right)
		// OR the right element to just before the Text View (left or right)
		FrameworkElement IWpfTextViewMargin.VisualElement
		{
			get
			{
				try
				{
					if (_globalHistoryPresenter != null)
					{
						return _globalHistoryPresenter.VisualElement;
					}
					return null;
				}
				catch (Exception ex)
				{
					Xout.LogExc(ex);
					return null;
				}
			}
		}

		// The margin never gets to Disable
		#region Implementation ITextViewMargin

		// I always "want" to be active
		bool ITextViewMargin.Enabled
		{
			get { return true; }
		}

		/// <summary>
		/// Just returns "itself"
		/// </summary>
		/// <param name="marginName">Name of the margin.</param>
		/// <returns></returns>
		ITextViewMargin ITextViewMargin.GetTextViewMargin(string marginName)
		{
			try
			{
				// An ordinal, case-sensitive match. "CS10GlobalHistoryRightMargin" matches the
				// provider's Name attribute. A null name throws, and the catch below turns that
				// into null.
				if (!marginName.Equals("CS10GlobalHistoryRightMargin") && !marginName.Equals("CS10GlobalHistoryLeftMargin"))
					return null;

				GlobalHistoryMargin margin = null;
				try
				{
					// The view's property key is the type GlobalHistoryMargin, so the first margin
					// stored for a view is returned to every later caller.
					margin = _wpfTextViewHost.TextView.Properties.GetOrCreateSingletonProperty(() => this);
				}
				catch
				{
				}
				return margin;
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
				return null;
			}
		}

		// Returns the width of the presenter, or zero when there is none
		double ITextViewMargin.MarginSize
		{
			get
			{
				try
				{
					if (_globalHistoryPresenter != null)
					{
						return _globalHistoryPresenter.Width;
					}
					return 0;
				}
				catch (Exception ex)
				{
					Xout.LogExc(ex);
					return 0;
				}
			}
		}

		/// <summary>
		/// All cleanup happens in the host's Closed handler instead.
		/// </summary>
		void IDisposable.Dispose()
		{
			// Nothing to dispose
		}
		#endregion
		#endregion Implementation IWpfTextViewMargin
	}
}
