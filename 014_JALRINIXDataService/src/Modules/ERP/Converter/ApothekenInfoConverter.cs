/*
 * Upgrades the three older pharmacy-info DTO versions to the V4 shape, with one ConvertToCurrent
 * overload per version, so callers can handle any incoming version as V4. Each newer version keeps
 * what the previous one mapped and adds its own fields. V1 gives the base identity data, V2 adds
 * the address and one set of wholesaler access data, and V3 adds the OblezaPoint credentials. V2
 * and V3 fold their flat IDF and SAP fields into a one-element GhZugangsdaten list.
 */
using JALRINIX.Contracts.ERP.Data;
using System;
using System.Collections.Generic;

namespace JALRINIX.DataService.Modules.ERP.Converter
{
    public class ApothekenInfoConverter
    {
        public static ApothekenInfoDtoV4 ConvertToCurrent(ApothekenInfoDtoV1 v1)
        {
            // PLZ, Ort, Strasse, GhZugangsdaten and the OblezaPoint fields are not assigned here,
            // so they keep whatever defaults ApothekenInfoDtoV4 gives them.
            return new ApothekenInfoDtoV4
            {
                DatabaseVersion = v1.DatabaseVersion,
                ERPSystemVersion = v1.ERPSystemVersion,
                Betriebsnummer = v1.Betriebsnummer,
                ApothekenName = v1.ApothekenName,
            };
        }
        public static ApothekenInfoDtoV4 ConvertToCurrent(ApothekenInfoDtoV2 v2)
        {
            return new ApothekenInfoDtoV4
            {
                DatabaseVersion = v2.DatabaseVersion,
                ERPSystemVersion = v2.ERPSystemVersion,
                Betriebsnummer = v2.Betriebsnummer,
                ApothekenName = v2.ApothekenName,
                PLZ = v2.PLZ,
                Ort = v2.Ort,
                Strasse = v2.Strasse,
                GhZugangsdaten = new List<ApothekenInfoDtoV4.GhZugangsdatenDto>
                {
                    new ApothekenInfoDtoV4.GhZugangsdatenDto
                    {
                        // The older versions hold only one access record and carry no wholesaler
                        // key of their own, so the key is fixed to this literal. IDF becomes the
                        // CustomerId, and the SAP fields become the login name and password.
                        GhKennung = "HER",
                        CustomerId = v2.IDF,
                        Benutzername = v2.SAP_Benutzername,
                        Password = v2.SAP_PWD,
                    }
                },
            };
        }
        /// <summary>
        /// Same mapping as V2, plus the two OblezaPoint credentials that first appear in V3.
        /// </summary>
        public static ApothekenInfoDtoV4 ConvertToCurrent(ApothekenInfoDtoV3 v3)
        {
            return new ApothekenInfoDtoV4
            {
                DatabaseVersion = v3.DatabaseVersion,
                ERPSystemVersion = v3.ERPSystemVersion,
                Betriebsnummer = v3.Betriebsnummer,
                ApothekenName = v3.ApothekenName,
                PLZ = v3.PLZ,
                Ort = v3.Ort,
                Strasse = v3.Strasse,
                GhZugangsdaten = new List<ApothekenInfoDtoV4.GhZugangsdatenDto>
                {
                    new ApothekenInfoDtoV4.GhZugangsdatenDto
                    {
                        GhKennung = "HER",
                        CustomerId = v3.IDF,
                        Benutzername = v3.SAP_Benutzername,
                        Password = v3.SAP_PWD,
                    }
                },
                OblezaPointPassword = v3.OblezaPointPassword,
                OblezaPointUser = v3.OblezaPointUser,
            };
        }
    }
}
