using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap
{
	/// <summary>
	/// My IKeyProcessorProvider class to use
	/// </summary>
	[Export(typeof(IKeyProcessorProvider))]
	[ContentType("text")]
	[TextViewRole(PredefinedTextViewRoles.Document)]
	[Name("CS10CodeMapKeyProcessor")]
	[Order(Before = "VisualStudioKeyboardProcessor")]
	internal sealed class KeyProcessorFactory : IKeyProcessorProvider
	{
		/// <summary>
		/// Gets the associated processor.
		/// </summary>
		/// <param name="wpfTextView">The WPF text view.</param>
		/// <returns>KeyProcessor instance</returns>
		public KeyProcessor GetAssociatedProcessor(IWpfTextView wpfTextView)
		{
			try
			{
				// Keyed by the processor type, so each view gets one MyKeyProcessor and later
				// calls for the same view return that instance.
				return wpfTextView.Properties.GetOrCreateSingletonProperty( typeof( MyKeyProcessor ),	() => new MyKeyProcessor() );
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
				// On failure the view gets no key processor, and the editor keeps working without
				// it.
				return null;
			}
		}

	}

	/// <summary>
	/// My KeyProcessor defintion of what keys to listen for
	/// </summary>
	internal class MyKeyProcessor : KeyProcessor
	{
		/// <summary>
		/// Holds the args from preview key event
		/// </summary>
		private KeyEventArgs _args = null;

		/// <summary>
		/// Gets a value indicating whether this instance is interested in handled events.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is interested in handled events; otherwise, <c>false</c>.
		/// </value>
		public override bool IsInterestedInHandledEvents
		{
			get
			{
				// True so the processor still sees keys that another handler already marked
				// handled, keeping _args current.
				return true;
			}
		}

		/// <summary>
		/// Ctrls pressed.
		/// </summary>
		/// <returns><c>true</c> if ctrl is pressed; otherwise, <c>false</c>.</returns>
		public bool CtrlPressed()
		{
			// Before the first key event there are no args, so no modifier counts as pressed.
			if (_args == null)
			{
				return false;
			}

			try
			{
				// Masks one flag, so with Ctrl+Shift held both this and ShiftPressed return true.
				return (_args.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0;
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
				return false;
			}
		}

		/// <summary>
		/// Shifts pressed.
		/// </summary>
		/// <returns><c>true</c> if shift is pressed; otherwise, <c>false</c>.</returns>
		public bool ShiftPressed()
		{
			if (_args == null)
			{
				return false;
			}

			try
			{
				return (_args.KeyboardDevice.Modifiers & ModifierKeys.Shift) != 0;
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
				return false;
			}
		}

		/// <summary>
		/// Previews the key down.
		/// </summary>
		/// <param name="args">The <see cref="System.Windows.Input.KeyEventArgs" /> instance containing the event data.</param>
		public override void PreviewKeyDown(KeyEventArgs args)
		{
			// Stored before the base call, so the modifier checks read this event even if the base
			// call throws.
			_args = args;

			try
			{
				base.PreviewKeyDown(args);
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}
		}

		/// <summary>
		/// Previews the key up.
		/// </summary>
		/// <param name="args">The <see cref="System.Windows.Input.KeyEventArgs" /> instance containing the event data.</param>
		public override void PreviewKeyUp(KeyEventArgs args)
		{
			// Key up also replaces _args, so the checks read whichever event came last.
			_args = args;

			try
			{
				base.PreviewKeyUp(args);
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}
		}
	}
}
