/*
 * Minimal patient case record. IsSynchronized treats a case as synced from the cloud when it has a
 * non-empty Author.
 */
using System;

namespace VALNOTEC.Client.Models {

    public class PatientcaseTiny {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Author { get; set; }
    }


    public static class PatientcaseTinyExtension {

        /// <summary>
        /// 是否从云端同步下来
        /// </summary>
        /// <returns></returns>
        public static bool IsSynchronized(this PatientcaseTiny pcase) {
            // A null case returns false rather than throwing.
            return pcase != null && !string.IsNullOrEmpty(pcase.Author);
        }
    }

}
