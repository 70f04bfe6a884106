/*
 * Builds a grouped, bindable list of messages for one NestedPart and keeps it current. Assigning
 * NestedPart moves the MessagesChanged subscription from the old part to the new one and rebuilds
 * MessageCollection. A static InvalidatePartMessages event lets any code force every loaded view
 * model to rebuild. OnLoaded and OnClosed must be called in pairs, because the static event keeps
 * subscribed instances alive.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Media;
using fmInterfaceBase.Components;
using fmWPFApp.LinkItem;
using Color = System.Drawing.Color;
using Sylenix.Dental;
using bridaLia.DataBinding;
using fmWPFBase.Utilities;
using Sylenix.AppBase;
using RgbColor = Sylenix.Utils.RgbColor;

namespace bridaLia.Controls 
{
	public class PartMessagesViewModel : INotifyPropertyChanged
	{
		public delegate void InvalidatePartMessagesHandler();
		public static event InvalidatePartMessagesHandler InvalidatePartMessages;

		/// <summary>
		/// Raises the static event for every view model currently between OnLoaded and OnClosed.
		/// </summary>
		public static void InvalidatePartMessagesSuggested()
		{
			if (InvalidatePartMessages != null) InvalidatePartMessages();
		}

		public PartMessagesViewModel()
		{
		}

		public void OnLoaded()
		{
			InvalidatePartMessages += OnInvalidatePartMessages;
		}

		public void OnClosed()
		{
			InvalidatePartMessages -= OnInvalidatePartMessages;
			if (NestedPart != null && NestedPart.Messages != null)
			{
				NestedPart.Messages.MessagesChanged -= OnMessagesChanged;
			}
		}


		private NestedPart mNestedPart;
		public NestedPart NestedPart
		{
			get => mNestedPart;
			set
			{
				if (mNestedPart != value)
				{
					NestedPart oldPart = mNestedPart;
					mNestedPart = value;
					UpdateMessages(oldPart, mNestedPart);
					NotifyPropertyChanged("NestedPart");
				}
			}
		}


		private ObservableCollection<MessageItem> mMessageCollection;
		public ObservableCollection<MessageItem> MessageCollection
		{
			get => mMessageCollection;
			set
			{
				if (mMessageCollection != value)
				{
					mMessageCollection = value;
					// Grouping is attached to the default view of each new collection instance, so
					// replacing the collection regroups it by MessageGroup.
					AddGrouping();
					NotifyPropertyChanged("MessageCollection");
				}
			}
		}


		private void AddGrouping()
		{
			if (MessageCollection == null)
				return;

			CollectionViewSource.GetDefaultView(MessageCollection).GroupDescriptions.Add(new PropertyGroupDescription("MessageGroup"));
		}

		/// <summary>
		/// Always detaches from the old part before anything else. When old and new are the same
		/// part, as in OnMessagesChanged, this stops the handler from being attached twice.
		/// </summary>
		private void UpdateMessages(NestedPart nestedPartOld, NestedPart nestedPartNew)
		{
			if (nestedPartOld != null && nestedPartOld.Messages != null)
				nestedPartOld.Messages.MessagesChanged -= OnMessagesChanged;

			if (MessageCollection == null)
				MessageCollection = new ObservableCollection<MessageItem>();

			// With a null part, or a part that has no Part or Messages, the list is simply left
			// empty.
			MessageCollection.Clear();

			if (nestedPartNew != null && nestedPartNew.Part != null && nestedPartNew.Messages != null)
			{
				List<MessageItem> messages = new List<MessageItem>();

				foreach (var item in nestedPartNew.Messages)
				{
					if (item == null)
						continue;
					messages.Add(new MessageItemGrouped(
						item.Severity,
						item.Message.GetString(),
						nestedPartNew.Part.Name,
						Color.Black,
						LinkItemManager.Instance?.GetLinkItems(item.ID, item.Message)
						));
				}

				// A part with no messages gets one None-severity placeholder entry, so the list
				// never shows empty for a valid part.
				if (messages.Count == 0)
				{
					messages.Add(new MessageItemGrouped(MessageSeverity.None,
						MultiLanguageUtil.TranslateStringID("General_None","None"),
						nestedPartNew.Part.Name,
						Color.Black,
						null));
				}

				// The list is replaced with a new collection rather than refilled, which runs
				// AddGrouping on the new view.
				MessageCollection = new ObservableCollection<MessageItem>(messages);

				nestedPartNew.Messages.MessagesChanged += OnMessagesChanged;
			}

		}

		private void OnMessagesChanged(object sender)
		{
			UpdateMessages(NestedPart, NestedPart);
		}

		private void OnInvalidatePartMessages()
		{
			if (NestedPart != null)
			{
				// The two flips leave UpdateDependents at its starting value. Any effect comes
				// only from the two assignments themselves.
				NestedPart.UpdateDependents = !NestedPart.UpdateDependents;
				NestedPart.UpdateDependents = !NestedPart.UpdateDependents;
			}
			UpdateMessages(NestedPart, NestedPart);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
