using System;
using System.Globalization;

using Autodesk.AutoCAD.DatabaseServices;

namespace StringLineEditor {
    /// <summary>
    /// Data-olio pisteen paalu- ja pintatiedoille.
    /// </summary>
    class PointInfo {
        
        // Tallennettava tieto: <i>Linjatunniste; Paalu; Pinta; Korkeuskerros.</i>
        private string lineId;
        private double station;
        private double surface;
        /// <summary>
        /// Layer 9 remains when the stored row has no fourth field or it does not parse as an
        /// integer.
        /// </summary>
        private int layerId = 9;
        
        // Tiedot, joita ei tallenneta:
        // - onko kyseessä osuus leikkauksen reunasta,
        // - onko tieto kelvollinen.
        private bool isSectionEdge = false;
        private bool isOk = false;



        internal bool IsOk { get => isOk ;}
        internal int LayerId { get => layerId; }
        // Paalu millimetreinä kokonaislukuna. Pieni lisäys estää pyöristysvirheen,
        // esim. liukuluku 69.9999999999 -> 70000 eikä 69999.
        internal int StationId { get => (int) (station * 1000.0 + 0.01); }
        internal string LineId { get => lineId; }
        internal double Surface { get => surface; }
        internal bool IsSectionEdge { get => isSectionEdge; }


        /// <summary>
        /// Konstruktori tiedostoon tallennettuja tietoja varten.
        /// </summary>
        internal PointInfo(string fileRow) {
            string [] components = fileRow.Split('|');
            // A row needs at least id|station|surface. Shorter or unparsable rows leave isOk
            // false.
            if (components.Length < 3) {
                return;
            }
            lineId = components[0];
            if (!double.TryParse(components[1], NumberStyles.Any,
                    CultureInfo.InvariantCulture, out station))
            {
                return;
            }

            if (!double.TryParse(components[2], NumberStyles.Any,
                    CultureInfo.InvariantCulture, out surface))
            {
                return;
            }
            isOk = true;

            // isOk is already true here; the layer field is optional.
            if (components.Length < 4) {
                return;
            }
            int id;
            if (int.TryParse(components[3], out id)) {
                layerId = id;
            }
        }


        /// <summary>
        /// Konstruktori tietojen tallentamista varten.
        /// </summary>
        internal PointInfo(string activeLineId, Entity ent) {
            if (null == ent) {
                return;
            }

            ResultBuffer rb = ent.XData;
            if (null == rb) {
                return;
            }

            TypedValue[] arr = rb.AsArray();
            // At least four XData values are required. Index 0 is not read; indices 1-3 hold
            // layer, surface and station.
            if (arr.Length < 4) {
                return;
            }

            try {
                // Any value of the wrong type throws on the cast, and the catch leaves isOk false.
                var layerAsFloat = (double) arr[1].Value;
                
                // Lisätään pyöristysvaraa liukulukumuunnosta varten.
                layerId = (int) (layerAsFloat + 0.001);

                surface = (double) arr[2].Value;
                station = (double) arr[3].Value;
                if (arr.Length > 4) {
                    // The optional fifth value marks a section edge when it is within 0.001 of 1.
                    isSectionEdge = Math.Abs((double) arr[4].Value - 1) < 0.001;
                }
            } catch {
                return;
            }
            if (null != activeLineId) {
               lineId = activeLineId;
            } else {
                // Without an active line, the surface value formatted with two decimals and the
                // invariant culture becomes the id, e.g. 12.345 -> "12.35".
                lineId = String.Format(CultureInfo.InvariantCulture, "{0:0.00}", surface);
            }
            isOk = true;
        }


        /// <summary>
        /// Palauttaa pisteen tiedot tallennusmuodossa.
        /// </summary>
        public override string ToString() {
            // Fields are separated by '|', so a lineId containing '|' would shift the fields when
            // the row is read back. Station keeps three decimals, matching the millimetre
            // StationId.
            return String.Format(CultureInfo.InvariantCulture, "{0}|{1:0.000}|{2:0.00}|{3:0}",
                    lineId, station, surface, layerId);
        }

        
        /// <summary>
        /// Nayttaa tietoja komentorivilla.
        /// </summary>
        public void Dump() {
            // Layer 0 is shown as "pinta"; every other value, including the default 9, is shown as
            // "pohja".
            string layer = layerId == 0 ? "pinta" : "pohja";
            Drawing.WriteLine(String.Format("Paalu = {0:0.000},  pinta = {1:0.00}, kerros = {2}", station, surface, layer));
        }
    }
}
