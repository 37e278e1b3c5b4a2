/*
 * Ties one Outlook inspector window to a new Guid and to its command bar controls. It subscribes
 * to the inspector's Close event, and on close it detaches the handler and raises OnInspectorClose
 * with that Guid. The owner can then use the Guid to find and drop the matching wrapper.
 */
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using NorteNor.Helpers;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;

namespace NorteNor.OutlookAPI
{
	public class ControlsOnInspectorWrapper
	{
		#region Fields

		private readonly Guid _id;
		private Inspector _inspector;
        

		#endregion
		#region Constructor

		/// <summary>
		/// Follows the inspector's Close event until it fires.
		/// </summary>
		public ControlsOnInspectorWrapper(Inspector inspector)
		{
			_id = Guid.NewGuid();
			_inspector = inspector;
			((InspectorEvents_10_Event)_inspector).Close += InspectorClose;
		}

		#endregion
		#region Events

        /// <summary>
        /// Raised at most once per wrapper, carrying the Id of the inspector that closed.
        /// </summary>
        public event OnInspectorCloseDelegate OnInspectorClose;

		#endregion
		#region Properties

		public Inspector Inspector
		{
			get
			{
				return _inspector;
			}
		}

		public Guid Id
		{
			get
			{
				return _id;
			}
		}

		public CommandBar CbAutodeskInspectorPanel { get; set; }

		public CommandBarButton BMailSendAndAdd { get; set; }

		public CommandBarButton BMailAddToTelretor { get; set; }

		#endregion
		#region Methods

		/// <summary>
		/// The handler detaches itself first, so a repeated Close does not raise the event again.
		/// The null check covers the case where nobody has subscribed.
		/// </summary>
		private void InspectorClose()
		{
			((InspectorEvents_10_Event)_inspector).Close -= InspectorClose;

			if (OnInspectorClose != null)
			{
				OnInspectorClose(_id);
			}
		}

		#endregion
	}
}
