/*
 * Describes a base: its names, folder, server, database, version bounds and a list of alternative
 * bases.
 */
using System;
using System.Collections.Generic;

namespace Alnotor.ZalvaVik.Desktop
{
    class Base
    {
        /// <summary>
        /// Each instance has its own list; the property exposes it for adding items, not for
        /// replacing it.
        /// </summary>
        private List<Base> alternatives = new List<Base>();

        public Base()
        {
        }

        /// <summary>
        /// Copies nine properties only. The copy gets its own empty Alternatives and leaves
        /// AutoBase, Server, Database and the Conf version bounds at their defaults.
        /// </summary>
        public Base Copy()
        {
            return new Base()
            {
                Alias = Alias,
                Description = Description,
                NameTemplate = NameTemplate,
                FolderName = FolderName,
                HandlingName = HandlingName,
                MaxVersion = MaxVersion,
                MinVersion = MinVersion,
                Version = Version,
                ShowVersionAsString = ShowVersionAsString
            };
        }

        public List<Base> Alternatives { get { return alternatives; } }
        public string Alias { get; set; }
        public bool AutoBase { get; set; }
        public System.Version ConfMaxVersion { get; set; }
        public System.Version ConfMinVersion { get; set; }
        public string Database { get; set; }
        public string Description { get; set; }
        public string FolderName { get; set; }
        public string HandlingName { get; set; }
        public System.Version MaxVersion { get; set; }
        public System.Version MinVersion { get; set; }
        public string NameTemplate { get; set; }
        public string Server { get; set; }
        public bool ShowVersionAsString { get; set; }
        public string Version { get; set; }
    }
}
