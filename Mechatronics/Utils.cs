/*
 * Deep-copies an object by binary-serializing it into a memory stream and deserializing it back.
 * Every reachable type must be serializable or Serialize throws.
 */
using Autodesk.AutoCAD.DatabaseServices;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Autodesk.Electrical.Mechatronics
{
    static class Utils
    {
        public static Returntype DeepClone<Returntype>(Returntype obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                // The stream is rewound so that Deserialize reads from the start.
                stream.Position = 0;
                return (Returntype)formatter.Deserialize(stream);
            }
        }
    }
}
