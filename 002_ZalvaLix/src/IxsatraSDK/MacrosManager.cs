/*
 * Keeps two lists of MacroItem, the user's macros and the receiver queries, each under a fixed
 * heading. Both are loaded and saved together as one object in macros.json through Store.
 */
using System;
using System.Collections.Generic;

namespace IxsatraSDK
{
    public partial class MotorInterface
    {
        /// <summary>
        /// The user's macros and the built-in receiver queries, both kept in macros.json.
        /// </summary>
        public class MacrosManager
        {
            const string FileName = "macros.json";

            public class MacroItem
            {
                /// <summary>
                /// DeleteMacro matches on this to find the items to remove.
                /// </summary>
                public string GUID { get; set; }
                public string Name { get; set; }
                public string ToDo { get; set; }
            }

            public class MacrosList : List<MacroItem>
            {
                public string Heading { get; set; }
            }

            // What is written to the file: the lists' items, since their headings are fixed.
            class Stored
            {
                public List<MacroItem> MyMacros { get; set; }
                public List<MacroItem> IxsatraMacros { get; set; }
            }

            public MacrosList MyMacros { get; } = new MacrosList { Heading = "My macros" };
            public MacrosList IxsatraMacros { get; } = new MacrosList { Heading = "Receiver queries" };

            public MacrosManager()
            {
                // These defaults, four built-in queries and no user macros, are passed to
                // Store.Load. Whatever the two lists hold afterwards is copied into the headed
                // lists.
                var stored = new Stored
                {
                    MyMacros = new List<MacroItem>(),
                    IxsatraMacros = new List<MacroItem>
                    {
                        // Each query ends its line, as the receiver runs a command only once it ends.
                        new MacroItem { GUID = "builtin-show", Name = "Show configuration", ToDo = "$JSHOW\r\n" },
                        new MacroItem { GUID = "builtin-identity", Name = "Receiver identity", ToDo = "$JI\r\n" },
                        new MacroItem { GUID = "builtin-licence", Name = "Licence", ToDo = "$JK\r\n" },
                        new MacroItem { GUID = "builtin-diff", Name = "Differential source", ToDo = "$JDIFF\r\n" },
                    }
                };
                Store.Load(FileName, stored);
                // AddRange fills the existing headed instances, which the get-only properties
                // expose.
                MyMacros.AddRange(stored.MyMacros);
                IxsatraMacros.AddRange(stored.IxsatraMacros);
            }

            public void SaveMacros()
            {
                // Each MacrosList is passed as its base List, so only its items reach the file.
                Store.Save(FileName, new Stored { MyMacros = MyMacros, IxsatraMacros = IxsatraMacros });
            }

            public void DeleteMacro(string GUID)
            {
                // RemoveAll drops every item with that GUID from both lists, built-in queries
                // included. Nothing is saved until SaveMacros is called.
                MyMacros.RemoveAll(m => m.GUID == GUID);
                IxsatraMacros.RemoveAll(m => m.GUID == GUID);
            }
        }
    }
}
