/*
 * Presents the parts behind the current selection for viewing and editing. Each read of Parts
 * turns SelectedObjects into nested parts. That list feeds a part type list, a mill template list,
 * a property dictionary shown only for a single part, and a grouped message list. Picking an entry
 * in either selection list writes it back to every part, except while the list itself is being
 * rebuilt. The property and message results are cached; part events, command ends and
 * UpdateFromModel clear these caches and raise PropertyChanged so bindings read them again.
 * OnLoaded and UpdateFromModel attach the event handlers, and OnClosing removes them.
 */
namespace bridaLia.Controls
{
	#region Using Directives

	using bridaLia.Commands;
	using bridaLia.DataBinding;
	using bridaLia.Operation;
	using fmInterfaceBase.Commands;
	using fmWPFBase.Commands;
	using Sylenix.Dental;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Threading;

	#endregion

	/// <summary>
	/// Raises PropertyChanged by property name, so the strings passed to NotifyPropertyChanged must
	/// match the public property names exactly.
	/// </summary>
	public class PartInfoViewModel : INotifyPropertyChanged
	{
		#region Fields

		/// <summary>
		/// The item shown as the current part type. It can be the "Various" placeholder built by
		/// UpdatePartTypes.
		/// </summary>
		private bridaLia.DataBinding.PartTypeItem mSelectedPartType = null;
		private System.Collections.ObjectModel.ObservableCollection<bridaLia.DataBinding.PartTypeItem> mCollectionPartTypes = new System.Collections.ObjectModel.ObservableCollection<bridaLia.DataBinding.PartTypeItem>();
		/// <summary>
		/// True only while UpdatePartTypes rebuilds the list. While it is set, assigning
		/// SelectedPartType does not write the type back to the parts.
		/// </summary>
		private bool mIsUpdatePartTypes = false;

		/// <summary>
		/// Created on first use by the FilterOperations property and reused afterwards.
		/// </summary>
		private fmHyperDent.AppLogic.FilterOperations mFilterOperations = null;

		private bridaLia.DataBinding.MillTemplateItem mSelectedMillTemplate = null;
		private System.Collections.ObjectModel.ObservableCollection<bridaLia.DataBinding.MillTemplateItem> mCollectionMillTemplate = new System.Collections.ObjectModel.ObservableCollection<bridaLia.DataBinding.MillTemplateItem>();
		/// <summary>
		/// Same guard as mIsUpdatePartTypes, used by UpdateTemplates and the SelectedMillTemplate
		/// setter.
		/// </summary>
		private bool mIsUpdateTemplates = false;

		/// <summary>
		/// Built on the first read of PartProperties when exactly one part is selected. Null means
		/// it is rebuilt on the next read.
		/// </summary>
		private bridaLia.DataBinding.PartPropertyDictionary mPartProperties = null;

		/// <summary>
		/// Keys passed to PartPropertyDictionary as hidden properties. Part type and template are
		/// shown through this class's two selection lists instead.
		/// </summary>
		private static readonly List<String> PartHiddenProps = new List<String>(new String[] { "parttype", "parttemplate" });

		/// <summary>
		/// Cached result of PartMessages. Null means the next read collects the messages again.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<bridaLia.DataBinding.MessageItemGroupedByParts> mPartMessages = null;

		#endregion

		#region Constructor

		/// <summary>
		/// Builds both selection lists right away but attaches no event handlers. That happens in
		/// OnLoaded or UpdateFromModel.
		/// </summary>
		public PartInfoViewModel(Sylenix.Dental.DomainModel model, List<Object> selectedObjects)
		{
			Model = model;
			SelectedObjects = selectedObjects;

			//Commands
			CommandEditTemplate = new fmWPFBase.Commands.RelayCommand(
				CommandEditTemplate_Execute,
				CommandEditTemplate_CanExecute);		

			//OK/Close
			OKCommand = new fmWPFBase.Commands.RelayCommand(Execute_OK);

			//Initialize
			UpdatePartTypes();
			UpdateTemplates();
		}

		public void UpdateFromModel(Sylenix.Dental.DomainModel model, List<Object> selectedObjects)
		{
			Model = model;
			SelectedObjects = selectedObjects;

			// Caches are cleared before the notifications below, so bindings that read again get
			// values for the new selection.
			mPartProperties = null;
			mPartMessages = null;

			NotifyPropertyChanged("SelectedPartName");
			NotifyPropertyChanged("IsSinglePart");
			NotifyPropertyChanged("IsSinglePartFree");
			NotifyPropertyChanged("PartProperties");
			NotifyPropertyChanged("PartMessages");

			UpdatePartTypes();
			UpdateTemplates();

			AttachToEvents();

			// The edit command depends on the selection in the command context, so its enabled
			// state is re-checked.
			CommandEditTemplate?.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Re-raises the displayed values and subscribes to part and command events. Pair it with
		/// OnClosing.
		/// </summary>
		public void OnLoaded()
		{
			NotifyPropertyChanged("SelectedPartName");
			NotifyPropertyChanged("IsSinglePart");
			NotifyPropertyChanged("IsSinglePartFree");
			NotifyPropertyChanged("PartProperties");
			NotifyPropertyChanged("PartMessages");

			AttachToEvents();
		}

		public void OnClosing()
		{
			DetachFromEvents();
		}

		public void OnRelease()
		{
		}

		private void AttachToEvents()
		{
			// Detaching first means a second call does not add the same handlers twice to the same
			// parts or to the command handler.
			DetachFromEvents();

			//Part messages
			List<Sylenix.Dental.NestedPart> parts = this.Parts;
			if (parts != null) 
			{
				foreach (Sylenix.Dental.NestedPart part in parts)
				{
					// A part with no Messages object gets neither handler, so its field changes
					// are not observed either.
					if ((part != null) && (part.Messages != null))
					{
						part.Messages.MessagesChanged += OnMessagesChanged;
						part.FieldChanged += OnFieldChanged;
					}
				}
			}

			//Command Executed
			CommandHandler ch = CommandHandler.GetInstance();
			if (ch != null)
			{
				// Each command that starts gets an end handler, so the messages and the edit
				// command state refresh once it finishes.
				ch.CommandRunningEvent += OnCommandRunning;
			}
		}

		private void DetachFromEvents()
		{
			//Part messages
			List<Sylenix.Dental.NestedPart> parts = this.Parts;
			if (parts != null) 
			{
				foreach (Sylenix.Dental.NestedPart part in parts)
				{
					if ((part != null) && (part.Messages != null))
					{
						part.Messages.MessagesChanged -= OnMessagesChanged;
						part.FieldChanged -= OnFieldChanged;
					}
				}
			}

			//Command Executed
			CommandHandler ch = CommandHandler.GetInstance();
			if (ch != null)
			{
				ch.CommandRunningEvent -= OnCommandRunning;
			}
		}

		#endregion

		#region OK

		public fmWPFBase.Commands.RelayCommand OKCommand { get; set; }
		/// <summary>
		/// Clears the global selection and does not change any part.
		/// </summary>
		public void Execute_OK()
		{
			Globals.GetInstance()?.GetCommandContext()?.Selection?.Clear();
		}

		#endregion

		#region Model Data

		public Sylenix.Dental.DomainModel Model { get; private set; }
		public List<Object> SelectedObjects { get; private set; }

		private void OnCommandRunning(Command command)
		{
			// OnCommandRunning hooks a handler on the command, and OnCommandEnded removes it
			// again.
			if (command == null) return;

			command.CommandEnded += OnCommandEnded;
		}

		private void OnCommandEnded(Command command)
		{
			if (command == null) return;
			// Unsubscribes at once, so each command run triggers at most one refresh from this
			// handler.
			command.CommandEnded -= OnCommandEnded;

			mPartMessages = null;
			NotifyPropertyChanged("PartMessages");

			CommandEditTemplate?.RaiseCanExecuteChanged();
		}

		#endregion

		#region Selected Part

		/// <summary>
		/// Builds a new list on every read and never returns null. A PartInfoEntity contributes its
		/// NestedPart, a NestedPart is added as is, and any other object is skipped. Duplicates are
		/// kept: selecting an entity and its own part yields that part twice.
		/// </summary>
		public List<Sylenix.Dental.NestedPart> Parts
		{
			get
			{
				var parts = new List<Sylenix.Dental.NestedPart>();

				if (this.SelectedObjects != null)
				{
					foreach (Object obj in this.SelectedObjects)
					{
						if (obj != null)
						{
							if (obj is Sylenix.Dental.PartInfoEntity)
							{
								Sylenix.Dental.PartInfoEntity entity = (Sylenix.Dental.PartInfoEntity)obj;
								Sylenix.Dental.NestedPart nestedPart = entity.NestedPart;
								if (nestedPart != null) parts.Add(nestedPart);
							}
							else if (obj is Sylenix.Dental.NestedPart)
							{
								parts.Add((Sylenix.Dental.NestedPart)obj);
							}
						}
					}
				}

				return parts;
			}
		}

		/// <summary>
		/// Non-null only when the list has exactly one entry. With two selected parts it returns
		/// null, so IsSinglePart is false and PartProperties stays null.
		/// </summary>
		public Sylenix.Dental.NestedPart Part
		{
			get
			{
				List<Sylenix.Dental.NestedPart> parts = this.Parts;
				return ((parts != null) && (parts.Count == 1)) ? parts[0] : null;
			}
		}

		public bool IsSinglePart
		{
			get { return (Part != null); }
		}

		public bool IsSinglePartFree
		{
			get
			{
				// False when there is no single part, otherwise whatever CanEdit reports for it.
				return (Part?.CanEdit()) ?? false;
			}
		}

		/// <summary>
		/// Replaces every PartInfoEntity and NestedPart in the global selection with the parts from
		/// Parts. Other selected objects stay.
		/// </summary>
		public void OnSelectParts()
		{
			//Update Selection since updated parts set else selected object may be removed within function Part
			SelectionOperationManager.Instance.UseInfoPageForPart = false;
			Sylenix.Dental.ObjectSelection selection = Globals.GetInstance()?.GetCommandContext()?.Selection;
			if (selection != null)
			{
				bool enableEvent = selection.EnableSelectionChangedEvent;
				try
				{
					//Update Selection. This will fire "SelectionChanged" event. Therefore we need to disable events while changed selection and reanble it afterwards.
					selection.EnableSelectionChangedEvent = false;

					//Remove object which are now invalid
					Object[] objs = selection.GetObjects();
					if (objs != null)
					{
						foreach (Object obj in objs)
						{
							if (obj != null)
							{
								if (obj is Sylenix.Dental.PartInfoEntity)
								{
									selection.Remove(obj);
								}
								else if (obj is Sylenix.Dental.NestedPart)
								{
									selection.Remove(obj);
								}
							}
						}
					}

					//Add objects which are now valid
					List<Sylenix.Dental.NestedPart> valid = this.Parts;
					if (valid != null)
					{
						foreach (Sylenix.Dental.NestedPart obj in valid)
						{
							if (obj != null)
							{
								selection.Add(obj);
							}
						}
					}
				}
				finally
				{
					//Enable events again
					selection.EnableSelectionChangedEvent = true;
				}
			}
		}

		/// <summary>
		/// Constant. Nothing in this class makes it false.
		/// </summary>
		public Boolean IsReadonly
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Name of the single selected part. For zero or several parts, or a part with no Part, it
		/// is the translated "none" text, falling back to "-".
		/// </summary>
		public String SelectedPartName
		{
			get
			{
				Sylenix.Dental.NestedPart part = this.Part;
				return ((part != null) && (part.Part != null)) ? part.Part.Name
					: fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
			}
		}

		#endregion

		#region Select Part Type

		public PartTypeItem SelectedPartType
		{
			get
			{
				return mSelectedPartType;
			}

			set
			{
				// Compares by reference, so assigning the same item again neither notifies nor
				// writes to the parts.
				if (mSelectedPartType != value)
				{
					mSelectedPartType = value;
					NotifyPropertyChanged("SelectedPartType");

					if (mIsUpdatePartTypes == false)
					{
						// Only selections made outside UpdatePartTypes reach the parts, for
						// example a user choosing a type in the list.
						AssignPartTypeToParts(mSelectedPartType);
					}
				}
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<PartTypeItem> CollectionPartTypes
		{
			get
			{
				return mCollectionPartTypes;
			}

			set
			{
				mCollectionPartTypes = value;
				NotifyPropertyChanged("CollectionPartTypes");
			}
		}

		/// <summary>
		/// Finds the type shared by all selected parts and builds the list around it. Parts of
		/// types T and T give T. T and U, or any part without a type, give null, and null shows the
		/// "Various" item. A failure is reported in a message box, and the guard flag is reset in
		/// finally.
		/// </summary>
		public void UpdatePartTypes()
		{
			try
			{
				this.mIsUpdatePartTypes = true;

				//Determine selected PartType from selected parts
				Sylenix.Dental.IPartType selectedPartType = null;
				if (this.Parts != null)
				{
					foreach (Sylenix.Dental.NestedPart itemPart in this.Parts)
					{
						if (itemPart != null)
						{
							Sylenix.Dental.IPartType itemType = itemPart.Part?.Type;
							if (itemType == null)
							{
								// One untyped part ends the scan and forces the "Various" entry.
								selectedPartType = null;
								break;
							}
							else if (selectedPartType == null)
							{
								selectedPartType = itemType;
							}
							else if (!selectedPartType.EqualsPartType(itemType))
							{
								selectedPartType = null;
								break;
							}
						}
					}
				}

				//Determine PartTypes
				FilterOperations.InitializePartTypes();
				var partTypes = FilterOperations.GetPartTypes();

				PartTypeItem selectedItem = null;
				var items = new List<PartTypeItem>();
				if (partTypes != null)
				{
					//Add valie PartTypes
					foreach (Sylenix.Dental.IPartType partType in partTypes)
					{
						if (partType != null)
						{
							var item = new PartTypeItem(partType);
							items.Add(item);

							if (selectedPartType != null)
							{
								if (selectedPartType.EqualsPartType(partType))
								{
									selectedItem = item;
								}
							}
						}
					}

					//Add selected part type if it was not found so far
					if (selectedPartType != null && selectedItem == null)
					{
						var item = new PartTypeItem(selectedPartType);
						items.Add(item);

						selectedItem = item;
					}
				}

				//Add "empty/Multi values" item
				if (selectedItem == null)
				{
					// Placeholder built with no part type and the translated "Various" label.
					var item = new PartTypeItem(null, fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Various", "Various"));
					items.Add(item);

					selectedItem = item;
				}

				// The collection is replaced before the selection, so the bound list already
				// contains the item when SelectedPartType changes. The guard flag is still set, so
				// nothing is written back.
				this.CollectionPartTypes = new System.Collections.ObjectModel.ObservableCollection<PartTypeItem>(items);
				this.SelectedPartType = selectedItem;
			}
			catch (Exception ex)
			{
				InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error);
			}
			finally
			{
				mIsUpdatePartTypes = false;
			}
		}

		/// <summary>
		/// Sets the chosen type on the Part of every selected nested part. It returns early when
		/// the item carries no part type. Afterwards it removes the first entry marked IsEmpty, so
		/// the mixed-value entry cannot be chosen again once one type applies to all parts.
		/// </summary>
		public void AssignPartTypeToParts(PartTypeItem typeItem)
		{
			if (this.Parts == null) return;

			Sylenix.Dental.IPartType partType = typeItem?.PartType;
			if (partType == null) return;
			
			try
			{
				foreach (var nestedPart in this.Parts)
				{
					var part = nestedPart?.Part;
					if (part != null)
					{
						part.Type = partType;
					}
				}

				//Remove "empty/Multi values" item
				if (this.CollectionPartTypes != null)
				{
					PartTypeItem item = null;
					foreach (var entry in this.CollectionPartTypes)
					{
						if ((entry != null) && entry.IsEmpty)
						{
							item = entry;
							break;
						}
					}

					if (item != null)
					{
						this.CollectionPartTypes.Remove(item);
						NotifyPropertyChanged("CollectionPartTypes");
					}
				}
			}
			catch (Exception ex)
			{
				InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error);
			}
		}

		/// <summary>
		/// Created on first access and then reused for every UpdatePartTypes call.
		/// </summary>
		private fmHyperDent.AppLogic.FilterOperations FilterOperations
		{
			get
			{
				if (mFilterOperations == null)
				{
					mFilterOperations = new fmHyperDent.AppLogic.FilterOperations();
				}
				return mFilterOperations;
			}
		}

		#endregion

		#region Select Mill Template

		public MillTemplateItem SelectedMillTemplate
		{
			get
			{
				return mSelectedMillTemplate;
			}

			set
			{
				// Reference comparison as for SelectedPartType. Writing back is skipped while
				// UpdateTemplates runs.
				if (mSelectedMillTemplate != value)
				{
					mSelectedMillTemplate = value;
					NotifyPropertyChanged("SelectedMillTemplate");


					if (mIsUpdateTemplates == false)
					{
						AssignTemplateToParts(mSelectedMillTemplate);
					}
				}
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<MillTemplateItem> CollectionMillTemplate
		{
			get
			{
				return mCollectionMillTemplate;
			}

			set
			{
				mCollectionMillTemplate = value;
				NotifyPropertyChanged("CollectionMillTemplate");
			}
		}

		/// <summary>
		/// Makes three passes over the parts: the shared part type, the shared blank material
		/// (compared with Equals) and the mill template (compared by profile Name). These decide
		/// which templates to offer and which one is current. Errors go to a message box, and
		/// finally resets the guard.
		/// </summary>
		public void UpdateTemplates()
		{
			try
			{
				this.mIsUpdateTemplates = true;

				//Determine selected PartType and material from selected parts
				IPartType selectedPartType = null;
				Sylenix.Dental.Material selectedMaterial = null;
				bool selectedMaterialValid = true;
				bool selectedMillStratValue = true;
				MillStrategy selectedMillStrat = null;
				MillStrategyProfile selectedTemplate = null;
				if (this.Parts != null)
				{
					foreach (var nestedPart in this.Parts)
					{
						if (nestedPart != null)
						{
							IPartType itemType = nestedPart.Part?.Type;
							if (itemType == null)
							{
								selectedPartType = null;
								break;
							}
							else if (selectedPartType == null)
							{
								selectedPartType = itemType;
							}
							else if (!selectedPartType.EqualsPartType(itemType))
							{
								selectedPartType = null;
								break;
							}
						}
					}

					foreach (var nestedPart in this.Parts)
					{
						if (nestedPart != null)
						{
							// The material comes from the part's Blank. A part with no blank or
							// material ends the scan with no shared material.
							Sylenix.Dental.Material itemMaterial = nestedPart.Blank?.Mat;
							if (itemMaterial == null)
							{
								selectedMaterial = null;
								break;
							}
							else if (selectedMaterial == null)
							{
								selectedMaterial = itemMaterial;
							}
							else if (!selectedMaterial.Equals(itemMaterial))
							{
								selectedMaterial = null;
								break;
							}
						}
					}


					// selectedMillStrat stays set only if exactly one of the scanned parts has a
					// strategy. A second strategy clears it and switches off the check. With parts
					// P1 and P2 whose profiles are both named "X", selectedTemplate is P1's
					// profile and selectedMillStrat is null.
					foreach (var nestedPart in this.Parts)
					{
						if (nestedPart != null)
						{
							var nestStrat = nestedPart.MillStrategy;
							if (nestStrat != null && selectedMillStratValue)
							{
								if (selectedMillStrat == null)
								{
									selectedMillStrat = nestStrat;
								}
								else
								{
									selectedMillStratValue = false;
									selectedMillStrat = null;
								}
							}
							
							// A part with no strategy or no base profile ends the scan with no
							// shared template.
							var itemStrat = nestStrat?.BaseProfile;

							if (itemStrat == null)
							{
								selectedTemplate = null;
								break;
							}
							else if (selectedTemplate == null)
							{
								selectedTemplate = itemStrat;
							}
							else if (!selectedTemplate.Name.Equals(itemStrat.Name))
							{
								selectedTemplate = null;
								break;
							}
						}
					}
				}


				//Determine PartType specific templates
				int partCount = this.Parts?.Count ?? 0;
				// With more than one part and a mixed type or material, only a "Various" item is
				// offered, for example two parts on different materials. A single part never takes
				// this branch.
				if ((partCount > 1) && ((selectedPartType == null) || (selectedMaterial == null)))
				{
					MillTemplateItem item = new MillTemplateItem(null, null, fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Various", "Various"));
					CollectionMillTemplate = new System.Collections.ObjectModel.ObservableCollection<MillTemplateItem>(new MillTemplateItem[] { item });
					SelectedMillTemplate = item;
				}
				else
				{
					// The currently selected machine is passed to the template lookup, together
					// with the type and material.
					Sylenix.Dental.Machinetool machine = Globals.GetInstance()?.GetCommandContext()?.Machine_Selected();

					// Without a shared type there are no candidates, and the list becomes empty
					// further down.
					var partTypeTemplates = (selectedPartType != null)
						? fmHyperDent.AppLogic.FilterOperations.GetValidMillStrategies(selectedPartType, selectedMaterial, machine)
						: null;

					if (partTypeTemplates != null)
					{
						//Add valie templates
						var items = new System.Collections.ObjectModel.ObservableCollection<MillTemplateItem>();
						MillTemplateItem selectedItem = null;
						foreach (MillStrategyProfile template in partTypeTemplates)
						{
							// Only templates assignable to the template type for this part type
							// are offered.
							if (template != null && template.IsAssignableTo(Sylenix.Dental.MillTemplateType.PartTypeDependent(selectedPartType)))
							{
								// Each item carries the shared strategy, or null when several
								// parts had strategies.
								var item = new MillTemplateItem(template, selectedMillStrat);
								items.Add(item);

								if (selectedTemplate != null)
								{
									// Matched by name. If several templates share a name, the last
									// one becomes the selection.
									if (selectedTemplate.Name == template.Name)
									{
										selectedItem = item;
									}
								}
							}
						}

						//Add selected template if it was not found so far
						if (selectedItem == null)
						{
							if (selectedTemplate != null)
							{
								//Strategy selected
								var item = new MillTemplateItem(selectedTemplate, selectedMillStrat);
								items.Add(item);

								selectedItem = item;
							}
							else
							{
								//"empty/Multi values" item
								MillTemplateItem item = new MillTemplateItem(null, null);
								// A single part gets an unlabelled empty item. Several parts get
								// the "Various" label.
								if (partCount > 1)
								{
									item = new MillTemplateItem(null, null, fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Various", "Various"));
								}
								items.Add(item);

								selectedItem = item;
							}
						}

						CollectionMillTemplate = items;
						SelectedMillTemplate = selectedItem;
					}
					else
					{
						// No type or no candidate templates: the list is empty and nothing is
						// selected.
						CollectionMillTemplate = new System.Collections.ObjectModel.ObservableCollection<MillTemplateItem>(new List<MillTemplateItem>(0));
						SelectedMillTemplate = null;
					}
				}
			}
			catch (Exception ex)
			{
				InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error);
			}
			finally
			{
				mIsUpdateTemplates = false;
			}
		}

		/// <summary>
		/// Calls Assign with the chosen profile on the MillStrategy of each selected part. Parts
		/// with no strategy are left unchanged. Items with no MillProfile, such as the placeholders
		/// from UpdateTemplates, are ignored. Afterwards the first entry marked IsEmpty is removed
		/// from the list.
		/// </summary>
		public void AssignTemplateToParts(MillTemplateItem templateItem)
		{
			if (templateItem == null) return;
			if (templateItem.MillProfile == null) return;
			if (this.Parts == null) return;

			try
			{			
				foreach (var part in this.Parts)
				{
					if (part?.MillStrategy != null)
					{
						part.MillStrategy.Assign(templateItem.MillProfile);
					}
				}

				//Remove "empty/Multi values" item
				if (this.CollectionMillTemplate != null)
				{
					MillTemplateItem item = null;
					foreach (var entry in this.CollectionMillTemplate)
					{
						if ((entry != null) && entry.IsEmpty)
						{
							item = entry;
							break;
						}
					}

					if (item != null)
					{
						this.CollectionMillTemplate.Remove(item);
						NotifyPropertyChanged("CollectionMillTemplate");
					}
				}
			}
			catch (Exception ex)
			{
				InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error);
			}
		}

		#endregion

		#region Edit Template

		public fmWPFBase.Commands.RelayCommand CommandEditTemplate { get; set; }

		/// <summary>
		/// Enabled when GetValidParts accepts at least one part focused in the current command
		/// context. UpdateFromModel and each finished command ask for this to be checked again.
		/// </summary>
		private bool CommandEditTemplate_CanExecute()
		{
			var cc = Globals.GetInstance()?.GetCommandContext();
			if (cc == null) return false;

			var parts = bridaLia.Commands.SetTemplateEditorLiteMode.GetValidParts(cc, GetFocusedParts(cc));
			if (parts == null) return false;

			return (parts.Count > 0);
		}

		/// <summary>
		/// Uses the parts focused in the command context, not this.Parts. It makes them the only
		/// selection, restores the selection flags, then runs SetTemplateEditorLiteMode through the
		/// command handler.
		/// </summary>
		private void CommandEditTemplate_Execute()
		{
			var cc = Globals.GetInstance()?.GetCommandContext();
			if (cc == null) return;

			//Get parts
			var parts = GetFocusedParts(cc);

			//Update Selection
			bool oldDisableChanges = cc.Selection?.DisableChanges ?? false;
			bool oldEnableEvent = cc.Selection?.EnableSelectionChangedEvent ?? false;
			try
			{
				cc.Selection.DisableChanges = false; //To be able to Add/Remove objects
				cc.Selection.EnableSelectionChangedEvent = false;//Disable internal events to update UI and recalculate visible messages... 

				//Add
				cc.Selection.Clear();//will also disable message updates!!
				if (parts != null)
				{
					foreach (Sylenix.Dental.NestedPart part in parts)
					{
						if (part != null)
						{
							cc.Selection.Add(part);
						}
					}
				}
			}
			catch (Exception) { }
			finally { cc.Selection.EnableSelectionChangedEvent = true; cc.Selection.DisableChanges = oldDisableChanges; cc.Selection.EnableSelectionChangedEvent = oldEnableEvent; }

			CommandHandler.GetInstance()?.CommandExe(new bridaLia.Commands.SetTemplateEditorLiteMode());
		}

		/// <summary>
		/// Selected PartInfoEntity objects contribute their NestedPart first, then selected
		/// NestedPart objects follow. Nulls are skipped and duplicates kept. With a null context it
		/// returns an empty list.
		/// </summary>
		private List<Sylenix.Dental.NestedPart> GetFocusedParts(fmInterfaceBase.Commands.CommandContext cc)
		{
			//Process selected PartInfoEntity objects
			List<Sylenix.Dental.PartInfoEntity> partInfoEntities = cc?.AtLeastOneObjectSelected<Sylenix.Dental.PartInfoEntity>();
			var selObjs = new List<Sylenix.Dental.NestedPart>();
			if (partInfoEntities != null)
			{
				foreach (Sylenix.Dental.PartInfoEntity entity in partInfoEntities.Where(p => (p != null) && (p.NestedPart != null)))
				{
					selObjs.Add(entity.NestedPart);
				}
			}

			//Process selected Part objects
			List<Sylenix.Dental.NestedPart> parts = cc?.AtLeastOneObjectSelected<Sylenix.Dental.NestedPart>();
			if (parts != null)
			{
				foreach (Sylenix.Dental.NestedPart nestedPart in parts.Where(p => (p != null)))
				{
					selObjs.Add(nestedPart);
				}
			}

			return selObjs;
		}

		#endregion

		#region Select Part Properties

		/// <summary>
		/// Built lazily, and only for a single part. It stays null for zero or several parts.
		/// UpdateFromModel and a "processstatus" field change clear it.
		/// </summary>
		public PartPropertyDictionary PartProperties
		{
			get
			{
				if ((mPartProperties == null) && (this.Part != null))
				{
					mPartProperties = new PartPropertyDictionary(this.Part, PartInfoViewModel.PartHiddenProps);
				}
				return mPartProperties;
			}
		}

		#endregion

		#region Messages

		/// <summary>
		/// Collected once and cached until a reset. Each non-deleted part with a Part contributes
		/// its messages, plus an error entry if the user has locked it. Entries are then copied by
		/// severity, and the default view is grouped by MessageGroup.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<MessageItemGroupedByParts> PartMessages
		{
			get
			{
				if (mPartMessages != null) return mPartMessages;

				fmInterfaceBase.Commands.CommandContext commandContext = Globals.GetInstance()?.GetCommandContext();

				//Get messages
				var messages = new System.Collections.ObjectModel.ObservableCollection<MessageItemGroupedByParts>();

				List<Sylenix.Dental.NestedPart> parts = this.Parts;
				if (parts != null)
				{
					//Collect
					var list = new List<fmInterfaceBase.Components.MessageItem>();
					foreach (Sylenix.Dental.NestedPart part in parts)
					{
						// Deleted parts and nested parts without a Part are left out entirely.
						if ((part != null) && (part.Part != null) && (!part.IsDeleted()))
						{
							//Messages
							Sylenix.Dental.ObjectMessages updated_messages = part.Messages;
							if (updated_messages != null)
							{
								foreach (Sylenix.Dental.ObjectMessageItem itemMessage in updated_messages)
								{
									if (itemMessage != null)
									{
										list.Add(new MessageItemGroupedByParts(itemMessage.Severity, itemMessage.Message.GetString(), part.Part.Name, System.Drawing.Color.Black, fmWPFApp.LinkItem.LinkItemManager.Instance?.GetLinkItems(itemMessage.ID, itemMessage.Message), commandContext, part));
									}
								}
							}

							//Lock
							if (part.GetUserLocked())
							{
								list.Add(new MessageItemGroupedByParts(Sylenix.Dental.MessageSeverity.Error, fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_General_Locked", "Part is locked - please unlock."), part.Part.Name, System.Drawing.Color.Black, fmWPFApp.LinkItem.LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_PartLocked), commandContext, part));
							}
						}
					}

					//Order
					foreach (MessageItemGroupedByParts itemMessage in list)
					{
						if ((itemMessage != null) && (itemMessage.ItemSeverity == Sylenix.Dental.MessageSeverity.Warning))
						{
							messages.Add(itemMessage);
						}
					}
					foreach (MessageItemGroupedByParts itemMessage in list)
					{
						if ((itemMessage != null) && (itemMessage.ItemSeverity == Sylenix.Dental.MessageSeverity.Error))
						{
							messages.Add(itemMessage);
						}
					}
					foreach (MessageItemGroupedByParts itemMessage in list)
					{
						if ((itemMessage != null) && (itemMessage.ItemSeverity == Sylenix.Dental.MessageSeverity.Info))
						{
							messages.Add(itemMessage);
						}
					}
				}

				//Group
				System.Windows.Data.CollectionViewSource.GetDefaultView(messages).GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("MessageGroup"));

				mPartMessages = messages;
				return mPartMessages;
			}
		}

		/// <summary>
		/// Drops the cache and notifies, so the binding reads PartMessages again and collects the
		/// current messages.
		/// </summary>
		private void OnMessagesChanged(Object changedProp)
		{
			mPartMessages = null;
			NotifyPropertyChanged("PartMessages");
		}

		private void OnFieldChanged(Object sender, string name)
		{
			// Only a change of "processstatus" matters here: it refreshes the edit flag and the
			// property dictionary. Messages are refreshed through OnMessagesChanged instead.
			if (name == "processstatus")
			{
				NotifyPropertyChanged("IsSinglePartFree");
				mPartProperties = null;
				NotifyPropertyChanged("PartProperties");
			}
		}

		#endregion

		#region Clipboard

		/// <summary>
		/// Copies the current messages as text, grouped by ItemID. Each ID is written on its own
		/// line, followed by one "● text" line per item. Items with the IDs A, B, A give "A", two
		/// bullets, "B", one bullet.
		/// </summary>
		public void OnCopyToClipboard()
		{
			StringBuilder sb = new StringBuilder();

			var messageGroups = PartMessages;
			if (messageGroups != null)
			{
				Dictionary<String, List<MessageItemGroupedByParts>> items = new Dictionary<String, List<MessageItemGroupedByParts>>();
				foreach (var item in messageGroups)
				{
					if (item != null)
					{
						List<MessageItemGroupedByParts> list;
						if (items.TryGetValue(item.ItemID, out list))
						{
							list.Add(item);
						}
						else
						{
							list = new List<MessageItemGroupedByParts>();
							list.Add(item);
							items.Add(item.ItemID, list);
						}
					}
				}
				foreach (var key in items.Keys)
				{
					// Items with an empty ID are collected but not written out.
					if (!String.IsNullOrEmpty(key) && items.TryGetValue(key, out var list))
					{
						sb.AppendLine(key);
						if (list != null)
						{
							foreach (var item in list)
							{
								if (item != null)
								{
									sb.Append("● ");
									sb.AppendLine(item.ItemText);
								}
							}
						}
					}
				}
			}

			// Replaces the clipboard text even when no messages exist. The text is then empty.
			System.Windows.Clipboard.SetText(sb.ToString());
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Does nothing when no handler is subscribed.
		/// </summary>
		private void NotifyPropertyChanged(String propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
