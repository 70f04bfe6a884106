// Stand-in for the CAM kernel's catalog database (Sylenix.Dental): reads catalog.xml (materials, blanks, fixtures, machines) if present.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Sylenix.Dental {
    /// <summary>The catalog file: &lt;catalog&gt; with material, blanktype, fixturetype, machinetool, lsmachinetype, color elements.</summary>
    internal static class Catalog {
        private static XElement sRoot;

        /// <summary>catalog.xml in the database folder ("configdbpath", e.g. from the command line's -configdbpath:) or the folder
        /// set as "catalogpath", else beside the program; empty when missing.</summary>
        public static XElement Root {
            get {
                if (sRoot != null) return sRoot;
                string dir = AppGlobals.Instance().GetValue("configdbpath") as string ?? AppGlobals.Instance().GetValue("catalogpath") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                string file = Path.Combine(dir, "catalog.xml");
                sRoot = File.Exists(file) ? XElement.Load(file) : new XElement("catalog");
                return sRoot;
            }
        }

        public static IEnumerable<XElement> Items(string name) => Root.Elements(name);
        public static string Str(XElement e, string attr, string def = "") => (string)e.Attribute(attr) ?? def;
        public static double Num(XElement e, string attr, double def = 0) => (double?)e.Attribute(attr) ?? def;
        public static bool Flag(XElement e, string attr) => (bool?)e.Attribute(attr) ?? false;
    }
}
