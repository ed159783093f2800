using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.Mechatronics.Core
{
    /// <summary>
    /// Base of the data-transfer objects that a host fills to update a design: an attribute bag.
    /// </summary>
    public abstract class DesignElementData
    {
        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();

        /// <summary>
        /// Sets an attribute; a null value removes it
        /// </summary>
        public void SetAttributeValue(string key, object value)
        {
            if (value == null)
                _attributes.Remove(key);
            else
                _attributes[key] = value;
        }

        /// <summary>
        /// Gets an attribute, or null when it is not set
        /// </summary>
        public object GetAttributeValue(string key)
        {
            object value;
            return _attributes.TryGetValue(key, out value) ? value : null;
        }

        internal IEnumerable<KeyValuePair<string, object>> Attributes
        {
            get { return _attributes; }
        }

        internal void CopyAttributesFrom(DesignElementData other)
        {
            foreach (KeyValuePair<string, object> attr in other._attributes)
                _attributes[attr.Key] = attr.Value;
        }
    }

    /// <summary>
    /// Identifies an entity in a document: the document (drawing) index and the entity handle.
    /// </summary>
    public class DocHdlData
    {
        public DocHdlData(int docIndex, long handle)
        {
            DocIndex = docIndex;
            Handle = handle;
        }

        public int DocIndex { get; private set; }

        public long Handle { get; private set; }

        public bool IsValid()
        {
            return DocIndex > 0 && Handle != 0;
        }

        public override bool Equals(object obj)
        {
            DocHdlData other = obj as DocHdlData;
            return other != null && other.DocIndex == DocIndex && other.Handle == Handle;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(DocIndex, Handle);
        }
    }

    /// <summary>
    /// A component of a document
    /// </summary>
    public class ComponentData : DesignElementData
    {
        public const string NAME = "NAME";
        public const string DISPNAME = "DISPNAME";
        public const string ISDISPLACEID = "ISDISPLACEID";
        public const string INSTCODE = "INSTCODE";
        public const string LOCCODE = "LOCCODE";
        public const string CATALOGNUM = "CATALOGNUM";
        public const string MFG = "MFG";
        public const string ASSMCODE = "ASSMCODE";
        public const string CATEGORY = "CATEGORY";
        public const string DESC1 = "DESC1";
        public const string DESC2 = "DESC2";
        public const string DESC3 = "DESC3";
        public const string ITEM = "ITEM";
        public const string RATING1 = "RATING1";
        public const string RATING2 = "RATING2";
        public const string ISPANEL = "ISPANEL";

        /// <summary>
        /// The entity of the component's main occurrence
        /// </summary>
        public DocHdlData DocHdl { get; set; }

        public Collection<ComponentPinData> Pins { get; set; }
    }

    /// <summary>
    /// A pin of a component; INDEX is the pin's position (1-based)
    /// </summary>
    public class ComponentPinData : DesignElementData
    {
        public const string INDEX = "INDEX";
        public const string NAME = "NAME";
        public const string ADDR = "ADDR";

        public ComponentPinData()
        {
        }

        /// <summary>
        /// Copies the attributes of the given pin data
        /// </summary>
        public ComponentPinData(ComponentPinData other)
        {
            if (other != null)
                CopyAttributesFrom(other);
        }

        public DocHdlData DocHdl { get; set; }

        /// <summary>
        /// The entities of the pin on the documents
        /// </summary>
        public Collection<DocHdlData> DocHdlCol { get; set; }

        public void AddDocHdlToCol(DocHdlData docHdl)
        {
            if (docHdl == null)
                return;

            if (DocHdlCol == null)
                DocHdlCol = new Collection<DocHdlData>();

            if (!DocHdlCol.Contains(docHdl))
                DocHdlCol.Add(docHdl);
        }
    }

    /// <summary>
    /// A terminal (a strip's terminal with its levels) or, with ACCESSORYNAME, a terminal accessory
    /// </summary>
    public class TerminalData : ComponentData
    {
        public const string ACCESSORYNAME = "ACCESSORYNAME";

        public Collection<TerminalLevelData> LevelData { get; set; }
    }

    /// <summary>
    /// A level of a terminal; level n has the internal pin 2n-1 and the external pin 2n
    /// </summary>
    public class TerminalLevelData : DesignElementData
    {
        public const string NUMBER = "NUMBER";
        public const string LABEL = "LABEL";
        public const string INTERNALPINNAME = "INTERNALPINNAME";
        public const string EXTERNALPINNAME = "EXTERNALPINNAME";
    }

    /// <summary>
    /// A connector (plug or jack)
    /// </summary>
    public class ConnectorCompData : ComponentData
    {
    }

    /// <summary>
    /// A cable
    /// </summary>
    public class CableData : ComponentData
    {
    }

    /// <summary>
    /// A document (drawing) with its components
    /// </summary>
    public class DrawingData : DesignElementData
    {
        public const string INDEX = "INDEX";
        public const string NAME = "NAME";
        public const string INSTALLATION = "INSTALLATION";
        public const string LOCATION = "LOCATION";

        public Collection<ComponentData> Comps { get; set; }
    }

    /// <summary>
    /// One end of a connection: a component and one of its pins
    /// </summary>
    public class ConnectionPtData
    {
        public ConnectionPtData(ComponentData comp, ComponentPinData pin)
        {
            Component = comp;
            Pin = pin;
        }

        internal ComponentData Component { get; private set; }

        internal ComponentPinData Pin { get; private set; }
    }

    /// <summary>
    /// A wire between two component pins
    /// </summary>
    public class ConnectionData : DesignElementData
    {
        public const string WIRENO = "WIRENO";
        public const string COLOR = "COLOR";
        public const string GAUGE = "GAUGE";
        public const string CATALOGNUM = "CATALOGNUM";
        public const string CABLE = "CABLE";
        public const string CABLEINST = "CABLEINST";
        public const string CABLELOC = "CABLELOC";
        public const string CABLECOLOR = "CABLECOLOR";
        public const string WIREID = "WIREID";
        public const string LENGTH = "LENGTH";

        public ConnectionData(ConnectionPtData start, ConnectionPtData end)
        {
            Start = start;
            End = end;
        }

        internal ConnectionPtData Start { get; private set; }

        internal ConnectionPtData End { get; private set; }
    }
}
