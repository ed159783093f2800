/*
 * Defines a key type and a value type for wire data. WireTypeId, made of a drawing index and a
 * layer name, overrides Equals and GetHashCode so it can be used as a hash key, and WireTypeData
 * holds a wire color and gauge.
 */
namespace Autodesk.Electrical.Database
{
    // wire type identification
    internal class WireTypeId
    {
        public WireTypeId(int dwgIndex, string layerName)
        {
            DrawingIndex = dwgIndex;
            LayerName = layerName;
        }

        public override bool Equals(object obj)
        {
            if (obj != null && this.GetType() == obj.GetType())
            {
                WireTypeId wireTypeId = obj as WireTypeId;
                // Equal when the indexes match and the layer names match ignoring case; two null
                // layer names count as equal, because string.Compare treats null as equal to null.
                if ((wireTypeId != null) && (wireTypeId.DrawingIndex == this.DrawingIndex) && 
                    (string.Compare(wireTypeId.LayerName, this.LayerName, System.StringComparison.OrdinalIgnoreCase) == 0))
                {
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // A null layer name hashes to 0, and the case-insensitive comparer gives "WIRES" and
            // "wires" the same hash, matching Equals.
            return this.DrawingIndex.GetHashCode() ^ ((LayerName != null) ? System.StringComparer.OrdinalIgnoreCase.GetHashCode(LayerName) : 0);
        }

        public int DrawingIndex { get; set; }
        public string LayerName { get; set; }
    }

    // wire type data
    internal class WireTypeData
    {
        public WireTypeData()
        {
            // Both values start as empty strings, not null.
            Color = string.Empty;
            Gauge = string.Empty;
        }
        public string Color { get; set; }
        public string Gauge { get; set; }
    }
}
