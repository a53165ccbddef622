/*
 * Bundles a list of Lisence records with three string fields. The list initializer makes the list
 * empty rather than null after construction.
 */
using System;
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    public sealed class LicenseView
    {
        public List<Lisence> Lisences { get; set; } = new List<Lisence>();

        public LicenseView()
        {
        }

        public string AuthFileID { get; set; }

        public string AuthMac { get; set; }

        public string ApplyValue { get; set; }
    }
}
