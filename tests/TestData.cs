/*
 * Builds a unique temporary XML file path for each call and opens an XPO data layer on a given
 * file.
 */
using System;
using System.IO;
using DevExpress.Xpo;

namespace TorbeTec.Tests {
    /// <summary>Temporary data files for the tests.</summary>
    static class TestData {
        public static string NewFile() {
            return Path.Combine(Path.GetTempPath(), "torbetec-test-" + Guid.NewGuid().ToString("N") + ".xml");
        }
        public static IDataLayer Open(string file) {
            return XpoDefault.GetDataLayer("Data Source=" + file);
        }
    }
}
