using System.Collections.Specialized;

namespace Autodesk.Electrical.Database
{
    // Bidirectional dwg name - index dictionary
    //
    internal class BiDwgNameIndexDict
    {
        private OrderedDictionary _forward = new OrderedDictionary();
        private OrderedDictionary _reverse = new OrderedDictionary();
        
        // constructor
        public BiDwgNameIndexDict()
        {
            Forward = new Indexer(_forward);
            Reverse = new Indexer(_reverse);
        }

        // add a new entry to dictionary
        //
        public void Add(string dwgName, int dwgIndex)
        {
            // Names and indexes must each be unique, since OrderedDictionary.Add throws on a
            // repeated key. The forward entry is stored first.
            _forward.Add(dwgName, dwgIndex);
            _reverse.Add(dwgIndex, dwgName);
        }

        public Indexer Forward { get; private set; }
        public Indexer Reverse { get; private set; }

        // Uses the [] operator to return back the indexer class for the
        // specified index.
        public class Indexer
        {
            private OrderedDictionary _dictionary;
            public Indexer(OrderedDictionary dictionary)
            {
                _dictionary = dictionary;
            }

            /// <summary>
            /// Setting through one Indexer changes only that direction. The other dictionary keeps
            /// its old entry.
            /// </summary>
            public int this[string dwgName]
            {
                // get the drawing index of the inner dictionary - using the drawing name as the key
                get
                {
                    // If the dictionary is null or key is not found in dictionary, return -1
                    if (_dictionary != null && _dictionary.Contains(dwgName))
                    {
                        return (int)_dictionary[dwgName];
                    }
                    else
                    {
                        return -1;
                    }
                }

                // set the drawing index of the inner dictionary - using the drawing name as the key
                set
                {
                    if (_dictionary != null)
                    {
                        _dictionary[dwgName] = value;
                    }
                    // else ignore
                }
            }

            /// <summary>
            /// Forward is keyed by name and Reverse by index, so asking the wrong Indexer finds
            /// nothing.
            /// </summary>
            public string this[int dwgIndex]
            {
                // get the drawing name of the inner dictionary - using the drawing index as the key
                get
                {
                    // If the dictionary is null or key is not found in dictionary, return null
                    if (_dictionary != null && _dictionary.Contains(dwgIndex))
                    {
                        // The object cast makes the int a key. Without it, OrderedDictionary's int
                        // indexer reads by position.
                        return _dictionary[(object)dwgIndex] as string;
                    }
                    else
                    {
                        return null;
                    }
                }

                // set the drawing name of the inner dictionary - using the drawing index as the key
                set
                {
                    if (_dictionary != null)
                    {
                        // Cast to object so the int is used as a key, not as a position.
                        _dictionary[(object)dwgIndex] = value;
                    }
                    // else ignore
                }
            }
        }        
    }
}
