using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Dialog container is a container of dialogs
	/// </summary>
	public class DialogContainer : IDialogContainer, IContainerChecker, ICallContainerChecker
	{
		ConcurrentDictionary<DialogID, ISIPDialog> dialogs;

		/// <summary>
		/// Contructor
		/// </summary>
		public DialogContainer()
		{
			dialogs = new ConcurrentDictionary<DialogID, ISIPDialog>();
		}

		/// <summary>
		/// Gets the count of dialogs
		/// </summary>
		public int Count
		{
			get { return dialogs.Count; }
		}

		/// <summary>
		/// Try to add a dialog to the container
		/// </summary>
		/// <param name="dialog">Dialog to add</param>
		public bool TryAdd(ISIPDialog dialog)
		{
			// The Terminated handler is attached only after a successful add, so a duplicate
			// DialogID neither replaces the stored dialog nor subscribes twice.
			if (dialogs.TryAdd(dialog.DialogID, dialog))
			{
				dialog.Terminated += dialog_Terminated;
				OnDialogAdded(dialog);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Try to look for a dialog in the container
		/// </summary>
		/// <param name="dialogID">Dialog ID</param>
		public ISIPDialog TryGetDialog(DialogID dialogID)
		{
			ISIPDialog dialog;
			dialogs.TryGetValue(dialogID, out dialog);
			return dialog;
		}

		/// <summary>
		/// Gets whether a dialog id is contained in the current container
		/// </summary>
		/// <param name="dialogID">Dialog ID</param>
		public bool Contains(DialogID dialogID)
		{
			return dialogs.ContainsKey(dialogID);
				}

		/// <summary>
		/// Try to remove a dialog from the container
		/// </summary>
		/// <param name="dialogID">Dialog ID</param>
		public bool TryRemoveDialog(DialogID dialogID)
		{
			ISIPDialog dialog;
			if (dialogs.TryRemove(dialogID, out dialog))
			{
				// The handler is detached so that a removed dialog no longer affects the
				// container.
				dialog.Terminated -= dialog_Terminated;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Try to look for a dialog by the pending dialog id
		/// </summary>
		/// <param name="pDialogID">Pending dialog id</param>
		public ISIPDialog TryGetDialog(PendingDialogID pDialogID)
		{
			// Linear scan; each entry is checked both as a UAC and as a UAS pending ID, and the
			// first match wins.
			foreach (var kvp in dialogs)
			{
				if (kvp.Key.AsUACPendingDialogID().Equals(pDialogID))
					return kvp.Value;
				if (kvp.Key.AsUASPendingDialogID().Equals(pDialogID))
					return kvp.Value;
			}
			return null;
		}

		/// <summary>
		/// Try to get a dialog from the container based on a received SIPMessage
		/// </summary>
		/// <param name="msg">SIPMessage which should correspond to an existing dialog</param>
		public ISIPDialog TryGetDialog(SIPMessage msg)
		{
			// The UAS form of the ID is tried before the UAC form because the tag order differs by
			// side.
			DialogID dialogID = DialogID.UASCalculateFromSIPMessage(msg);
			if (dialogID != null)
			{
				var dialogUAS = TryGetDialog(dialogID);
				if (dialogUAS != null)
					return dialogUAS;
			}
			dialogID = DialogID.UACCalculateFromSIPMessage(msg);
			if (dialogID != null)
			{
				var dialogUAC = TryGetDialog(dialogID);
				if (dialogUAC != null)
					return dialogUAC;
			}
			return null;
		}

		/// <summary>
		/// Clears the container
		/// </summary>
		public void Clear()
		{
			// Replacing the dictionary keeps the Terminated subscriptions of the old dialogs;
			// their later termination still raises DialogTerminated.
			dialogs = new ConcurrentDictionary<DialogID, ISIPDialog>();
		}


		/// <summary>
		/// Dialog Added event
		/// </summary>
		public event EventHandler<GenericEventArgs<ISIPDialog>> DialogAdded;

		/// <summary>
		/// Dialog Terminated event
		/// </summary>
		public event EventHandler<DialogTerminatedArgs> DialogTerminated;

		private void dialog_Terminated(object sender, DialogTerminatedArgs args)
		{
			// Removed before the event is raised, so handlers no longer find the dialog in the
			// container.
			TryRemoveDialog(args.Dialog.DialogID);
			OnDialogTerminated(args);
		}

		private void OnDialogTerminated(DialogTerminatedArgs args)
		{
			var handler = DialogTerminated;
			if (handler != null) handler(this, args);
		}

		private void OnDialogAdded(ISIPDialog dialog)
		{
			var added = DialogAdded;
			if (added != null) added(this, new GenericEventArgs<ISIPDialog>(dialog));
		}

		public bool IsCleared()
		{
			return dialogs.Count == 0;
		}
	}
}
