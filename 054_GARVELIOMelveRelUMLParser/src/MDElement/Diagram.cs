/*
 * Holds the in-memory form of a diagram read from a model file. A Diagram carries its owner, its
 * type strings, the element references it uses, and an MDOwnedViews tree of drawn views plus style
 * data. Each view in that tree is an MDElement subclass for a shape, a line or a text. Each of
 * those three constructors sets ElementType and creates empty MDOwnedViews for all eight nested
 * compartments and an empty extProperties map. Code that walks such a view can therefore recurse
 * into its compartments without null checks.
 */
#region Using;

using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

#endregion Using;

//https://wiki.eclipse.org/UML2_Notation_Model

namespace GARVELIO.MelveRel.UMLParser.MDElement
{
	/// <summary>
	/// The constructor gives usedElements and mdOwnedViews empty instances rather than null. The
	/// string fields stay null until they are assigned.
	/// </summary>
	public class Diagram : NamedElement
	{
		//Context is ownerOfDiagram
		public string context;
		/// <summary>
		/// Holds the same value as context when set through setOwnerOfDiagram. Assigning either
		/// field directly lets the two differ.
		/// </summary>
		public string ownerOfDiagram;

		public string type;
		public string umlType;
		public string diagramProperties;
        /// <summary>
        /// Created empty in the constructor. Nothing here checks for duplicate entries.
        /// </summary>
        public List<string> usedElements;

		public MDOwnedViews mdOwnedViews;

		public Diagram() : base()
		{
			usedElements = new List<string>();
			mdOwnedViews = new MDOwnedViews();
		}

		/// <summary>
		/// Writes one value into both owner fields, so readers of either field see the same owner.
		/// </summary>
		public void setOwnerOfDiagram(string owner)
		{
			ownerOfDiagram = owner;
			context = owner;
		}
	}
    /// <summary>
    /// The constructor creates an empty element list and an empty style holder, so both are
    /// non-null on a fresh instance.
    /// </summary>
    public class MDOwnedViews
    {
        public List<MDElement> mdElement { get; set; }
        public SymbolStyleDatas symbolStyles { get; set; }

        public MDOwnedViews()
		{
			mdElement = new List<MDElement>();
			symbolStyles = new SymbolStyleDatas();
        }
    }
    /// <summary>
    /// MDShape is an alias with the same underlying value as Shape. Comparing against either name
    /// gives the same result, and ToString on that value may print either name.
    /// </summary>
    public enum MDElementType
    {
        Shape,
        Line,
        Text,
        /* Include rectangular shapes and special shapes that are classified as rectangular, such as diamond. */
        MDShape = Shape
    }
    /// <summary>
    /// Initializes nothing itself. Every compartment, extProperties and Tag stay null unless a
    /// subclass constructor or a caller sets them. ElementType defaults to Shape, the enum's zero
    /// value.
    /// </summary>
    public abstract class MDElement
    {
        public MDElementType ElementType { get; set; }

        public string elementClass { get; set; }

        public string id { get; set; }
        public string elementID { get; set; }

        public string geometry { get; set; }

        public string symbolStyleID { get; set; }

        public MDOwnedViews mdOwnedViews { get; set; }
        public MDOwnedViews operands { get; set; }
        public MDOwnedViews regions { get; set; }
        public MDOwnedViews properties { get; set; }
        public MDOwnedViews parts { get; set; }
        public MDOwnedViews clauseCompartment { get; set; }
        public MDOwnedViews testBodyCompartment { get; set; }
        public MDOwnedViews setupTestBodyCompartment { get; set; }

        /// <summary>
        /// Untyped slot that this type never reads. Callers may attach any object.
        /// </summary>
        public object Tag { get; set; }

        //MDElement properties in cameo.
        public Dictionary<string, string> extProperties { get; set; }        
    }

    /// <summary>
    /// StyleGroup starts as an empty list.
    /// </summary>
    public class SymbolStyleDatas
	{
		public List<StyleElement> StyleGroup { get; set; }

		public SymbolStyleDatas()
		{
			StyleGroup = new List<StyleElement>();
		}
	}
	/// <summary>
	/// A style entry that can nest further StyleElement entries in StyleProperties, forming a tree.
	/// Unlike the shape, line and text classes, its constructor leaves the inherited compartments
	/// and extProperties null and ElementType at Shape.
	/// </summary>
	public class StyleElement : MDElement
	{
		//cameoItemText
		public string name { get; set; }

		//stereotype
		public string stereotype { get; set; }

		//containerStyle -> !PropertyManager.PropertyManager? making.
		public string propertyManagerID { get; set; }
		public string parentPropertyManager { get; set; }
        //containerStyle -> !ElementManager.PropertyAccess.Core.PropertyManager.ElementPropertyManager? making.
        public List<StyleElement> StyleProperties { get; set; }

		public StyleElement() : base()
		{
			StyleProperties = new List<StyleElement>();
		}
	}
	/// <summary>
	/// Takes the same steps as the line and text constructors, differing only in the ElementType it
	/// sets.
	/// </summary>
	public class MDShapeElement : MDElement
    {
        public MDShapeElement() : base()
        {
			ElementType = MDElementType.Shape;
			mdOwnedViews = new MDOwnedViews();
			operands = new MDOwnedViews();
			regions = new MDOwnedViews();
			properties = new MDOwnedViews();
			parts = new MDOwnedViews();
			clauseCompartment = new MDOwnedViews();
			testBodyCompartment = new MDOwnedViews();
			setupTestBodyCompartment = new MDOwnedViews();
			extProperties = new Dictionary<string, string>();
		}
    }

    public class MDLineElement : MDElement
	{
		public string linkFirstEndID { get; set; }
		public string linkSecondEndID { get; set; }
		/// <summary>
		/// Defaults to false until set.
		/// </summary>
		public bool nameVisible { get; set; }

		public MDLineElement() : base()
		{
			ElementType = MDElementType.Line;
			mdOwnedViews = new MDOwnedViews();
			operands = new MDOwnedViews();
			regions = new MDOwnedViews();
			properties = new MDOwnedViews();
			parts = new MDOwnedViews();
			clauseCompartment = new MDOwnedViews();
			testBodyCompartment = new MDOwnedViews();
			setupTestBodyCompartment = new MDOwnedViews();
			extProperties = new Dictionary<string, string>();
		}
	}

    public class MDTextElement : MDElement
	{
		/// <summary>
		/// Null until assigned; the constructor does not set it.
		/// </summary>
		public string text { get; set; }
		
		public MDTextElement() : base()
		{
			ElementType = MDElementType.Text;
			mdOwnedViews = new MDOwnedViews();
			operands = new MDOwnedViews();
			regions = new MDOwnedViews();
			properties = new MDOwnedViews();
			parts = new MDOwnedViews();
			clauseCompartment = new MDOwnedViews();
			testBodyCompartment = new MDOwnedViews();
			setupTestBodyCompartment = new MDOwnedViews();
			extProperties = new Dictionary<string, string>();
		}
	}
}
