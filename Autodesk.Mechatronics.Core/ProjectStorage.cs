/*
 * Converts a mechatronics project between its XML form and the in-memory Design and SideData
 * objects. ReadProject loads the side of the given guid as local data, the first other side as
 * peer data, and the links as (local, peer) key pairs seen from that guid. WriteSide serializes
 * one SideData, giving each component a key string that connections use to name their ends.
 * ReadSide rebuilds a SideData, reading all Document elements before any Connection element so
 * every key can be resolved. WriteLinks rewrites the Link and Unlinked elements that involve a
 * guid, and ReplaceSide swaps a freshly written side into the root before Save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Mechatronics.Core
{
    /// <summary>
    /// The persisted form of a mechatronics project, an XML document:
    ///   MechatronicsProject (syncSetting, lastSynchronized)
    ///     Side (guid, project, version) - what one participant published: Document/Component/Pin/Level, Connection
    ///     Link / Unlinked (side, key, peerSide, peerKey) - component links between two sides, and links undone
    /// The local store and the stream of an application use the same form.
    /// </summary>
    internal static class ProjectStorage
    {
        #region Files

        public static XElement Load(string file)
        {
            return XElement.Load(file);
        }

        public static void Save(XElement root, string file)
        {
            // GetFullPath gives a bare file name a folder, so creating the folder lets Save
            // succeed even when the directory does not exist yet.
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(folder);
            root.Save(file);
        }

        public static XElement NewProject()
        {
            return new XElement("MechatronicsProject");
        }

        #endregion

        #region Sides

        public static XElement FindSide(XElement root, string guid)
        {
            // A Side without a guid attribute casts to null, so it matches only when the guid
            // searched for is null too.
            return root.Elements("Side").FirstOrDefault(s => (string)s.Attribute("guid") == guid);
        }

        public static XElement FindPeerSide(XElement root, string guid)
        {
            // With more than two sides, only the first one that differs is returned; a Side
            // without a guid counts as different.
            return root.Elements("Side").FirstOrDefault(s => (string)s.Attribute("guid") != guid);
        }

        /// <summary>
        /// Puts the side into the document in place of the element of the same guid
        /// </summary>
        public static void ReplaceSide(XElement root, XElement side)
        {
            // Replacing in place keeps the side's position among the root's children; a new guid
            // is appended at the end.
            XElement old = FindSide(root, (string)side.Attribute("guid"));
            if (old != null)
                old.ReplaceWith(side);
            else
                root.Add(side);
        }

        /// <summary>
        /// Reads the side of the given guid into the design's local data, the other side into its peer data,
        /// the links of the given guid and the time of the last synchronization
        /// </summary>
        public static void ReadProject(XElement root, string guid, Design design)
        {
            XElement own = FindSide(root, guid);
            XElement peer = FindPeerSide(root, guid);
            // A missing side yields an empty SideData, so LocalData and PeerData are never left
            // null here.
            design.LocalData = own == null ? new SideData() : ReadSide(own);
            design.PeerData = peer == null ? new SideData() : ReadSide(peer);
            // The sets are cleared first because ReadLinks only adds, and a previous project's
            // pairs would otherwise remain.
            design.Links.Clear();
            design.Unlinked.Clear();
            ReadLinks(root, guid, design.Links, design.Unlinked);
            // The nullable cast yields null when the attribute is absent, which becomes
            // DateTime.MinValue.
            design.LastSynchronizedTime = (DateTime?)root.Attribute("lastSynchronized") ?? DateTime.MinValue;
        }

        public static XElement WriteSide(SideData data, string guid)
        {
            // Keys are assigned once up front so that Component elements and the from/to
            // attributes of connections use identical strings.
            Dictionary<ComponentData, string> keys = data.AssignKeys();
            XElement side = new XElement("Side", new XAttribute("guid", guid ?? string.Empty),
                                         new XAttribute("version", new EMXVersionMgd().getCurrentVersionStr()));
            if (data.ProjectName != null)
                side.SetAttributeValue("project", data.ProjectName);

            foreach (Document doc in data.Documents.Values)
            {
                XElement docElement = new XElement("Document", new XAttribute("index", doc.Index));
                // SetAttributeValue with a null value adds no attribute, and ReadSide's string
                // cast turns the missing attribute back into null.
                docElement.SetAttributeValue("name", doc.Name);
                docElement.SetAttributeValue("installation", doc.Location.InstallationCode);
                docElement.SetAttributeValue("location", doc.Location.LocationCode);
                foreach (ComponentData comp in doc.Comps.Where(c => c != null))
                {
                    // The runtime type name is what CreateComponentData later switches on to
                    // rebuild the right subclass.
                    XElement compElement = new XElement("Component", new XAttribute("kind", comp.GetType().Name), new XAttribute("key", keys[comp]));
                    if (comp.DocHdl != null)
                    {
                        compElement.SetAttributeValue("docIndex", comp.DocHdl.DocIndex);
                        compElement.SetAttributeValue("handle", comp.DocHdl.Handle);
                    }
                    WriteAttributes(compElement, comp);
                    // A null Pins collection is treated as empty and null pins are skipped.
                    foreach (ComponentPinData pin in (comp.Pins ?? new Collection<ComponentPinData>()).Where(p => p != null))
                        compElement.Add(WriteAttributes(new XElement("Pin"), pin));

                    TerminalData terminal = comp as TerminalData;
                    if (terminal != null && terminal.LevelData != null)
                    {
                        foreach (TerminalLevelData level in terminal.LevelData.Where(l => l != null))
                            compElement.Add(WriteAttributes(new XElement("Level"), level));
                    }
                    docElement.Add(compElement);
                }
                side.Add(docElement);
            }

            // Connections follow all documents because ReadSide resolves their ends through the
            // key map built while reading components.
            foreach (ConnectionData conn in data.Connections.Where(c => c != null))
            {
                XElement connElement = new XElement("Connection");
                WritePoint(connElement, "from", conn.Start, keys);
                WritePoint(connElement, "to", conn.End, keys);
                side.Add(WriteAttributes(connElement, conn));
            }
            return side;
        }

        public static SideData ReadSide(XElement side)
        {
            SideData data = new SideData();
            data.ProjectName = (string)side.Attribute("project");
            Dictionary<string, ComponentData> byKey = new Dictionary<string, ComponentData>();
            foreach (XElement docElement in side.Elements("Document"))
            {
                Document doc = new Document();
                // Documents are keyed by index, so a later Document element with the same index
                // replaces an earlier one.
                doc.Index = (int)docElement.Attribute("index");
                doc.Name = (string)docElement.Attribute("name");
                doc.Location.InstallationCode = (string)docElement.Attribute("installation");
                doc.Location.LocationCode = (string)docElement.Attribute("location");
                foreach (XElement compElement in docElement.Elements("Component"))
                {
                    ComponentData comp = CreateComponentData((string)compElement.Attribute("kind"));
                    ReadAttributes(compElement, comp);
                    // The handle is read only when docIndex was written, matching WriteSide, which
                    // writes both or neither.
                    if (compElement.Attribute("docIndex") != null)
                        comp.DocHdl = new DocHdlData((int)compElement.Attribute("docIndex"), (long)compElement.Attribute("handle"));
                    // Pins stays null when there are no Pin elements, so an empty Pins collection
                    // is read back as null.
                    if (compElement.Elements("Pin").Any())
                        comp.Pins = new Collection<ComponentPinData>(compElement.Elements("Pin").Select(p => ReadAttributes(p, new ComponentPinData())).ToList());

                    TerminalData terminal = comp as TerminalData;
                    if (terminal != null && compElement.Elements("Level").Any())
                        terminal.LevelData = new Collection<TerminalLevelData>(compElement.Elements("Level").Select(l => ReadAttributes(l, new TerminalLevelData())).ToList());

                    doc.Comps.Add(comp);
                    // If two components share a key, the later one wins and connections resolve to
                    // it.
                    byKey[(string)compElement.Attribute("key")] = comp;
                }
                data.Documents[doc.Index] = doc;
            }

            // Every key is known at this point; an unknown key still yields an end with a null
            // component.
            foreach (XElement connElement in side.Elements("Connection"))
            {
                ConnectionData conn = new ConnectionData(ReadPoint(connElement, "from", byKey), ReadPoint(connElement, "to", byKey));
                data.Connections.Add(ReadAttributes(connElement, conn));
            }
            return data;
        }

        #endregion

        #region Links

        public static void ReadLinks(XElement root, string guid, HashSet<(string Local, string Peer)> links, HashSet<(string Local, string Peer)> unlinked)
        {
            // Link and Unlinked elements are handled in one pass, each routed to its own set.
            foreach (XElement link in root.Elements().Where(e => e.Name == "Link" || e.Name == "Unlinked"))
            {
                HashSet<(string Local, string Peer)> set = link.Name == "Link" ? links : unlinked;
                // Pairs are oriented from guid's viewpoint. Example: Link side=A key=k1 peerSide=B
                // peerKey=k2 read for A gives (k1, k2), and read for B gives (k2, k1). Links
                // between other sides are ignored.
                if ((string)link.Attribute("side") == guid)
                    set.Add(((string)link.Attribute("key"), (string)link.Attribute("peerKey")));
                else if ((string)link.Attribute("peerSide") == guid)
                    set.Add(((string)link.Attribute("peerKey"), (string)link.Attribute("key")));
            }
        }

        /// <summary>
        /// Replaces the links of the given guid with the given ones (none when there is no peer side)
        /// </summary>
        public static void WriteLinks(XElement root, string guid, string peerGuid, HashSet<(string Local, string Peer)> links, HashSet<(string Local, string Peer)> unlinked)
        {
            // Every link that guid takes part in is removed, including those written with guid as
            // peerSide, so the links are rewritten with guid as side.
            root.Elements().Where(e => (e.Name == "Link" || e.Name == "Unlinked")
                                       && ((string)e.Attribute("side") == guid || (string)e.Attribute("peerSide") == guid)).Remove();
            // Returning after the removal means a missing peer drops all of guid's links.
            if (peerGuid == null)
                return;

            foreach ((string Local, string Peer) link in links)
                root.Add(new XElement("Link", new XAttribute("side", guid), new XAttribute("key", link.Local), new XAttribute("peerSide", peerGuid), new XAttribute("peerKey", link.Peer)));
            foreach ((string Local, string Peer) link in unlinked)
                root.Add(new XElement("Unlinked", new XAttribute("side", guid), new XAttribute("key", link.Local), new XAttribute("peerSide", peerGuid), new XAttribute("peerKey", link.Peer)));
        }

        #endregion

        #region Private helpers

        private static ComponentData CreateComponentData(string kind)
        {
            // An unknown or missing kind falls back to plain ComponentData, which keeps the
            // attributes, but Level elements are then not read.
            switch (kind)
            {
                case "TerminalData":
                    return new TerminalData();
                case "ConnectorCompData":
                    return new ConnectorCompData();
                case "CableData":
                    return new CableData();
                default:
                    return new ComponentData();
            }
        }

        private static void WritePoint(XElement element, string name, ConnectionPtData point, Dictionary<ComponentData, string> keys)
        {
            // A missing end writes no attribute, and ReadPoint returns null for it.
            if (point == null || point.Component == null)
                return;

            string key;
            // A component not found in keys gets SideData.BaseKey, so an end can name a component
            // that has no Component element.
            element.SetAttributeValue(name, keys.TryGetValue(point.Component, out key) ? key : SideData.BaseKey(point.Component));
            // The pin is recorded only by its INDEX, and only when that is stored as an int.
            object index = point.Pin == null ? null : point.Pin.GetAttributeValue(ComponentPinData.INDEX);
            if (index is int)
                element.SetAttributeValue(name + "Pin", (int)index);
        }

        private static ConnectionPtData ReadPoint(XElement element, string name, Dictionary<string, ComponentData> byKey)
        {
            string key = (string)element.Attribute(name);
            if (key == null)
                return null;

            ComponentData comp;
            byKey.TryGetValue(key, out comp);
            // The rebuilt end has a fresh pin carrying just INDEX; if the Pin attribute is absent,
            // the null value leaves INDEX unset.
            ComponentPinData pin = new ComponentPinData();
            pin.SetAttributeValue(ComponentPinData.INDEX, (int?)element.Attribute(name + "Pin"));
            return new ConnectionPtData(comp, pin);
        }

        /// <summary>
        /// Writes each attribute as an element A (k = key, t = b(ool), i(nt) or s(tring), v = value)
        /// </summary>
        private static XElement WriteAttributes(XElement element, DesignElementData data)
        {
            foreach (KeyValuePair<string, object> attr in data.Attributes)
            {
                // Only bool and int keep their type; any other value, for example a long or a
                // double, is written as text with t=s and is read back as a string.
                string type = attr.Value is bool ? "b" : attr.Value is int ? "i" : "s";
                element.Add(new XElement("A", new XAttribute("k", attr.Key), new XAttribute("t", type),
                                         new XAttribute("v", Convert.ToString(attr.Value, CultureInfo.InvariantCulture))));
            }
            return element;
        }

        private static T ReadAttributes<T>(XElement element, T data) where T : DesignElementData
        {
            foreach (XElement attr in element.Elements("A"))
            {
                string type = (string)attr.Attribute("t");
                // The t code picks the attribute cast that restores the value's type, mirroring
                // WriteAttributes.
                object value = type == "b" ? (object)(bool)attr.Attribute("v") : type == "i" ? (object)(int)attr.Attribute("v") : (string)attr.Attribute("v");
                data.SetAttributeValue((string)attr.Attribute("k"), value);
            }
            return data;
        }

        #endregion
    }
}
