/*
 * Plain data shapes for fiscal device information; Plus and Section declare no members, so items
 * in their lists carry no data.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fenvilin.odeal {
    // ===================== Modeller =====================


    class FiscalInfo {
        public int businessMode { get; set; }
        public int pluCount { get; set; }
        public List<Plus> plus { get; set; }
        /// <summary>
        /// Nullable, so a missing limit can be told apart from a limit of zero.
        /// </summary>
        public int? receiptLimit { get; set; }
        public int sectionCount { get; set; }
        public List<Section> sections { get; set; }
    }

    class Plus { }

    class Section { }
}
