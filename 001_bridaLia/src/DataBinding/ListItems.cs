using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ComboBoxTree;
using Sylenix.Dental;

namespace bridaLia.DataBinding
{
    /// <summary>Base of the type entries of the type combo boxes.</summary>
    public abstract class TypeItem
    {
        protected TypeItem(string typeID)
        {
            TypeID = typeID;
        }

        public string TypeID { get; }
        public abstract object TypeValue { get; }
        public abstract ImageSource ImageSrc { get; }
        public abstract string Label { get; }

        public override string ToString() => Label;
    }

    /// <summary>A connector profile in the connector panel.</summary>
    public class ConnectorProfileItem
    {
        public ConnectorProfileItem(ConnectorProfile connectorProfile)
        {
            ConnectorProfile = connectorProfile;
        }

        public ConnectorProfile ConnectorProfile { get; }
        public string Name => ConnectorProfile?.Name ?? string.Empty;

        /// <summary>Delivered with the application, not made by the user.</summary>
        public bool IsPresetProfile => ConnectorProfile != null && !ConnectorProfile.IsUserdefined;

        public override string ToString() => Name;
    }

    /// <summary>A part tag profile in the part tag panel.</summary>
    public class PartTagProfileItem
    {
        public PartTagProfileItem(TagProfile tagProfile)
        {
            TagProfile = tagProfile;
        }

        public TagProfile TagProfile { get; }
        public string Name => TagProfile?.Name ?? string.Empty;

        public override string ToString() => Name;
    }

    /// <summary>A pontic of the part in the pontic stepper; index 0 is the empty selection.</summary>
    public class PonticItem
    {
        public PonticItem(PonticPos ponticPos, int collectionIndex)
        {
            PonticPos = ponticPos;
            CollectionIndex = collectionIndex;
        }

        public static PonticItem CreateEmptySelectionItem() => new PonticItem(null, 0);

        public PonticPos PonticPos { get; private set; }
        public int CollectionIndex { get; }

        public string Label => PonticPos == null ? fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_All", "All") : CollectionIndex.ToString();

        public void Destroy()
        {
            PonticPos = null;
        }

        public override string ToString() => Label;
    }

    /// <summary>A preparation line of the part in the undercut panel; index 0 is the empty selection.</summary>
    public class PreplineItem
    {
        public PreplineItem(PrepLine prepLine, int collectionIndex)
        {
            PrepLine = prepLine;
            CollectionIndex = collectionIndex;
        }

        public static PreplineItem CreateEmptySelectionItem() => new PreplineItem(null, 0);

        public PrepLine PrepLine { get; private set; }
        public int CollectionIndex { get; }
        public bool IsEmptySelectionItem => CollectionIndex == 0 && PrepLine == null;

        public string Label => IsEmptySelectionItem ? fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_All", "All") : CollectionIndex.ToString();

        public void Destroy()
        {
            PrepLine = null;
        }

        public override string ToString() => Label;
    }

    /// <summary>The "no value" entry of a hierarchy combo box.</summary>
    public class EmptyValueHierarchyViewModel : ITreeViewItemModel
    {
        public EmptyValueHierarchyViewModel(string text)
        {
            DisplayText = text ?? fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
        }

        public string DisplayText { get; }
        public bool CanBeSelected => true;
        public IEnumerable<ITreeViewItemModel> GetChildren() => Enumerable.Empty<ITreeViewItemModel>();

        public override string ToString() => DisplayText;
    }
}
