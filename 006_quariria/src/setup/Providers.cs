/*
 * Keeps one shared, cached list of care providers that is loaded from the database and refreshed
 * only for rows changed since the last load. It can also hand out filtered copies of that list for
 * screens and pickers. A load runs in three passes: provider rows, then their registration
 * numbers, then which users they allow. Each pass looks providers up by id, so the first pass must
 * finish before the other two. Every filter builds a new Providers with no owner and fills its
 * List and IdHash directly. The copies share the same Provider objects as the cached list, so
 * flags set on an item by Grouped are seen everywhere.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using quariria.fin.orgs;
using quariria.healthidentifiers;
using quariria.helpers;
using quariria.model;
using quariria.setup;
using quariria.viewinterfaces;
using static quariria.viewinterfaces.Statics;
using lanvevel;

namespace quariria.setup
{
    public class Providers : DataList
    {
        /// <summary>
        /// Backing field for All; null until the first read of All.
        /// </summary>
        private static Providers _all;

        public static Providers All
        {
            // The first read builds the list with no owner and does a full load. Later reads
            // reload only when Expired is true, and then pass LastUpdated so that only changed
            // providers are read again.
            get
            {
                bool reload = false;
                if (_all == null)
                {
                    _all = new Providers(null);
                    _all.Load();
                }
                else if (_all.Expired) reload = true;
                if (reload) _all.Load(_all.LastUpdated);
                return _all;
            }
        }

        public override bool Expired
        {
            // All checks this before handing out the cached list; when it is true, Load is called
            // with LastUpdated.
            get
            {
                return CheckLastUpdated("u_provider");
            }
        }

        /// <summary>
        /// Each group is written as a name, a colon, then its options, and groups are split by
        /// semicolons. The '&amp;' prefixes stay in the match text, which is why Filter compares
        /// against "&amp;All", "&amp;Internal" and "&amp;External" as written.
        /// </summary>
        private string _availableFilterTypesOverride = "Status:Active,Inactive;Internal/External:&All,&Internal,&External";

        /// <summary>
        /// Read by AvailableFilterTypes; FilterInternal sets it so its copy offers only the Status
        /// group.
        /// </summary>
        public string AvailableFilterTypesOverride
        {
            get
            {
                return _availableFilterTypesOverride;
            }
            set
            {
                _availableFilterTypesOverride = value;
            }
        }

        /// <summary>
        /// Every instance, including the short-lived filter copies, gets the add-on-the-fly
        /// selector for "provider".
        /// </summary>
        public Providers(DataItem owner) : base(owner)
        {
            AddOnFly = AddOnFlySelector.Get("provider");
        }

        /// <summary>
        /// Always does a full reload, with no date, after the base refresh.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// With no date this is a full load: progress is shown, flags are reset and the numbers are
        /// read for every provider. With a date, the stored procedure is given that date, and only
        /// providers it returns have their numbers and allowed users read again.
        /// </summary>
        public void Load(DateTime? updatedDate = null)
        {
            // Stamped before the database is read, so LastLoaded records when this load started.
            LastLoaded = DateTime.Now;
            // Paired with DoEndUpdate at the end of the method, so listeners see one change for
            // the whole load.
            DoBeginUpdate();
            if (updatedDate == null) ProgressBar.Show("Loading providers");
            // Ids of the rows returned on an incremental load; this list limits the numbers and
            // user-access passes.
            List<int> updatedProviders = new List<int>();
            // Only a full load calls ResetFlagged. Every row read below sets Flagged to true, and
            // the sweep at the end removes any provider whose Flagged is false.
            if (updatedDate == null) ResetFlagged();
            "exec dbo.GetProvidersList".with("", r =>
            {
                // Display name is "surname, firstnames", e.g. "Smith, John"; Filter and Sort work
                // on this text.
                string name = r.to<string>("surname") + ", " + r.to<string>("firstnames");
                // A provider already in the list is updated in place, so any reference held
                // elsewhere sees the new values.
                Provider provider = FindById(r.to<int>("providerid"));
                if (provider == null)
                {
                    provider = Add(r.to<int>("providerid"), name);
                    // New items are marked clean at once; Dirty is set to false again after all
                    // fields are copied.
                    provider.Dirty = false;
                }
                // Only collected on incremental loads; a full load leaves this list empty and
                // reads every row in the later passes.
                if (updatedDate != null) updatedProviders.Add(provider.Id.Value);
                provider.Flagged = true;
                provider.Name = name;
                provider.Primary = r.to<byte>("primary") == 1;
                // Lookups go through the other cached lists, so an id with no match there leaves
                // the property null.
                provider.Title = Titles.All.FindById(r.to<int?>("fk_title_titleid"));
                provider.Firstnames = r.to<string>("firstnames") ?? "";
                provider.Surname = r.to<string>("surname") ?? "";
                provider.KnownName = r.to<string>("knownname") ?? "";
                provider.Internal = r.to<byte>("internal") == 1;
                provider.Location = r.to<string>("provat") ?? "";
                provider.ProviderType = ProviderTypes.All.FindById(r.to<int>("fk_provtype_provtypeid"));
                provider.BackColor = r.to<int>("backcolor");
                provider.ForeColor = r.to<int>("forecolor");
                provider.HospitalId = r.to<int?>("fk_hospital_masterid");
                provider.ClinicName = r.to<string>("clinicname") ?? "";
                provider.Practice = Facilities.All.FindById(r.to<int?>("fk_practice_masterid"));
                provider.BuildingBox = r.to<string>("bldgbox") ?? "";
                provider.StreetNumber = r.to<string>("streetnum") ?? "";
                provider.StreetName = r.to<string>("streetname") ?? "";
                provider.Town = Towns.All.FindById(r.to<int?>("fk_town_townid"));
                provider.Email = r.to<string>("email") ?? "";
                provider.RSDMailBox = r.to<string>("hlemail") ?? "";
                provider.FhirEndpoint = r.AsString("readchap");
                provider.MessageTypeId = r.to<int>("fk_msgtype_msgtypeid");
                // A stored 0 is read as 1, so PreferredCommunication always gets a nonzero value,
                // e.g. 0 becomes (PreferredCommunication)1.
                byte pc = r.to<byte>("prefcomm");
                if (pc == 0)
                {
                    pc = 1;
                }
                provider.PreferredCommunication = (PreferredCommunication)pc;
                provider.Home = r.to<string>("ahphone") ?? "";
                provider.HomeSTD = r.to<string>("ahstd") ?? "";
                provider.HomeISD = r.to<string>("ahisd") ?? "";
                provider.Business = r.to<string>("phone") ?? "";
                provider.BusinessSTD = r.to<string>("stdphone") ?? "";
                provider.BusinessISD = r.to<string>("isdphone") ?? "";
                provider.Mobile = r.to<string>("mobile") ?? "";
                provider.MobileSTD = r.to<string>("mobilestd") ?? "";
                provider.MobileISD = r.to<string>("mobileisd") ?? "";
                provider.Fax = r.to<string>("fax") ?? "";
                provider.FaxSTD = r.to<string>("stdfax") ?? "";
                provider.FaxISD = r.to<string>("isdfax") ?? "";
                provider.Other = r.to<string>("otherphone") ?? "";
                provider.OtherSTD = r.to<string>("otherstd") ?? "";
                provider.OtherISD = r.to<string>("otherisd") ?? "";
                provider.Credential = r.to<string>("credential") ?? "";
                provider.RevenueAccount = RevenueAccounts.All.FindById(r.to<int>("fk_revenue_revenueid"));
                provider.InvoiceTemplateId = r.to<int?>("fk_invoice_templateid");
                provider.ChargesProviderId = r.to<int?>("fk_charges_providerid");
                provider.AllowUseCreditOnHold = r.to<byte>("allowusecoh") == 1;
                provider.Regulars = r.to<byte>("regulars");
                provider.DoseProviderId = r.to<int?>("fk_doseprov_providerid");
                provider.SaveQuantityAndRepeats = r.to<byte>("quanrep") == 1;
                provider.Formulary = r.to<byte>("formulary");
                provider.SearchMode = r.to<byte>("searchmode");
                provider.Status = r.to<byte>("status");
                provider.Sex = r.to<string>("sex") ?? "";
                provider.BirthDate = r.to<DateTime?>("birthdate");
                provider.Tags = r.to<string>("tags") ?? "";
                provider.FileNumberPrefix = r.to<string>("fileprefix") ?? "";
                provider.ACCStartNo = r.to<string>("accstartno") ?? "";
                provider.ACCLastNo = r.to<string>("acclastno") ?? "";
                provider.ACCEndNo = r.to<string>("accendno") ?? "";
                provider.AllowGenerics = r.to<byte>("gensub") == 1;
                provider.Locum = r.to<byte>("locum") == 1;
                provider.PreferredProcedures = r.to<short>("prefproc");
                provider.PreferredCoding = r.to<short>("prefcoding");
                provider.PathologyOrdering = r.to<byte>("pathtest");
                provider.RadiologyOrdering = r.to<byte>("radtest");
                provider.OtherPathologyProviderId = r.to<int?>("fk_pathprov_providerid");
                provider.OtherRadiologyProviderId = r.to<int?>("fk_radprov_providerid");
                provider.HICPayeeProviderId = r.to<int?>("fk_hicpayee_providerid");
                provider.HICLocationId = r.to<int?>("fk_locationid_hiclocid");
                provider.HICType = r.to<byte>("hictype");
                provider.HICEmail = r.to<string>("hicemail") ?? "";
                provider.HIProviderType = HIProviderTypeList.All.FindById(r.to<int?>("fk_hiprovidertype_hiprovidertypeid"));
                provider.HIProviderSpecialty = HIProviderSpecialtyList.All.FindById(r.to<int?>("fk_HIProviderSpecialty_HIProviderSpecialtyId"));
                provider.HIProviderSpecialisation = HIProviderSpecialisationList.All.FindById(r.to<int?>("fk_HIProviderSpecialisation_HIProviderSpecialisationId"));
                provider.AddressUnitType = AddressUnitTypes.All.FindById(r.to<int?>("fk_addressUnittype_addressUnitTypeId"));
                provider.AddressUnitNumber = r.to<string>("addressUnitNumber") ?? "";
                provider.AddressLevelType = AddressLevelTypes.All.FindById(r.to<int?>("fk_addressLeveltype_addressLevelTypeId"));
                provider.AddressLevelNumber = r.to<string>("addressLevelNumber") ?? "";
                provider.MerchantId = r.to<string>("merchantid") ?? "";
                provider.AddToReg = r.to<byte>("newregs") == 1;
                provider.Dirty = false;
                provider.Preset = r.to<byte>("preset");
                // Both allowed-user lists are emptied for every provider row read, so the access
                // pass further down rebuilds them from scratch.
                provider.AllowedMedicalUserIds.Clear();
                provider.AllowedInvestigationUserIds.Clear();
                provider.ResourceId = r.to<int>("resourceid");
                // A provider counts as a page owner only when its resource id is above 0.
                provider.Pageowner = provider.ResourceId > 0;
                provider.HostProviderId = r.to<int?>("FK_HOST_PROVIDERID");
                // The clinicname value read above is always replaced here. With a hospital id, it
                // takes the Units entry's name, or "" if none is found. Otherwise it takes the
                // practice's name, or "" if there is no practice.
                if (provider.HospitalId != null)
                {
                    provider.ClinicName = Units.All.FindById(provider.HospitalId) != null ? Units.All.FindById(provider.HospitalId).Name : "";
                }
                else
                {
                    provider.ClinicName = provider.Practice?.Name ?? "";
                }
                provider.AutoInteractions = r.to<byte>("noautoint");
                provider.Interactions = r.to<byte>("interact");
                provider.InteractionMonths = r.to<short>("intmonths");
                provider.SafeScript = r.to<bool>("safescript");
                provider.UseNDETestKey = r.to<bool>("UseNDETestKey");
                provider.FHIRDirectoryID = r.AsString("FHIRDirectoryID");
                provider.FHIRLastUpdated = r.to<DateTime?>("FHIRLastUpdated");
            }, updatedDate);

            // The numbers pass runs on every full load, but on an incremental load only when some
            // providers changed. The id list then goes into an IN clause, which is why an empty
            // list must skip the query.
            if (updatedDate == null) ProgressBar.Show("Loading provider numbers");
            if (updatedDate == null || updatedProviders.Count > 0)
            ("select [fk_provider_providerid], [type], [number] from dbo.u_provnum with(nolock)" + (updatedDate != null ? " Where [fk_provider_providerid] in (" + string.Join(",", updatedProviders) + ")" : "")).with("", r =>
            {
                // Rows for providers not in the list, e.g. ones removed as status 2, are ignored.
                Provider provider = FindById(r.to<int>("fk_provider_providerid"));
                if (provider != null)
                {
                    // The type text is lowered and has its spaces removed before matching, so "HPI
                    // Number" matches "hpinumber". A type with no case is ignored, and a type with
                    // no row leaves the earlier value in place.
                    string typeC = (r.to<string>("type") ?? "").ToLower().Replace(" ", "");
                    string number = r.to<string>("number") ?? "";
                    switch (typeC)
                    {
                        case "nzmc":
                            provider.ProviderNZMC = number;
                            // Both this case and "provider" set UniquePersonId, so when a provider
                            // has both rows, the one read later decides it.
                            provider.UniquePersonId = provider.ProviderNZMC;
                            break;
                        case "ird":
                            provider.ProviderIRD = number;
                            break;
                        case "accpayee":
                            provider.ProviderACCPayee = number;
                            break;
                        case "acccontract":
                            provider.ProviderACCContract = number;
                            break;
                        case "agreement":
                            provider.ProviderAgreement = number;
                            break;
                        case "bankaccount":
                            provider.ProviderBankAccount = number;
                            break;
                        case "hpinumber":
                            provider.ProviderHPINumber = number;
                            break;
                        case "smspayee":
                            provider.ProviderSMSPayee = number;
                            break;
                        case "lspn":
                            provider.ProviderLSPN = number;
                            break;
                        case "entityid":
                            provider.ProviderEntityId = number;
                            break;
                        case "prescriber":
                            provider.ProviderPrescriber = number;
                            break;
                        case "provider":
                            provider.ProviderNumber = number;
                            // Only the left(6) part of the provider number is used here.
                            // GetProviderIdsOfSameProviderNum uses the same left(6) rule to link
                            // providers.
                            provider.UniquePersonId = provider.ProviderNumber.left(6);
                            break;
                        case "mbrn":
                            provider.ProviderMBRN = number;
                            break;
                        case "stdunit":
                            provider.ProviderSTDUnit = number;
                            break;
                        case "hpinumberstatus":
                            provider.ProviderHPINumberStatus = number;
                            break;
                        case "hpicertserialno":
                            provider.ProviderHPICertSerialNo = number;
                            break;
                        case "ahpra":
                            provider.ProviderAHPRA = number;
                            break;
                    }
                }
            });

            // The access query always reads every status-0 row. On an incremental load, only the
            // providers whose lists were cleared above take them, so the others keep the lists
            // they already had.
            if (updatedDate == null) ProgressBar.Show("Loading provider/user access");
            "select [fk_provider_providerid], [fk_allowuserid_uoptionid], [type] from dbo.u_provallowusers where [status] = 0".with("", r =>
            {
                Provider provider = FindById(r.to<int>("fk_provider_providerid"));
                // On a full load every known provider accepts rows. On an incremental load only
                // ids in updatedProviders do, which matches the lists that were cleared in the
                // first pass.
                if (provider != null && (updatedDate == null || updatedProviders.Contains(provider.Id.Value)))
                {
                    // Rows of type "MED" go to the medical list and rows of "INV" to the
                    // investigation list; other types are dropped.
                    if (r.to<string>("type") == "MED") {
                        provider.AllowedMedicalUserIds.Add(r.to<int>("fk_allowuserid_uoptionid"));
                    }
                    if (r.to<string>("type") == "INV")
                    {
                        provider.AllowedInvestigationUserIds.Add(r.to<int>("fk_allowuserid_uoptionid"));
                    }
                }
            });
            // Walking backwards lets items be removed without skipping the next one. List and
            // IdHash are both updated so lookups stay in step with the list.
            for (int i = List.Count - 1; i >= 0; i--)
            {
                Provider provider = (Provider)List[i];
                // Providers with status 2 are dropped even when returned by the query. So every
                // status left in the list is 0 or 1, which Filter calls Active and Inactive.
                if ((!provider.Flagged) || (provider.Status == 2))
                {
                    List.Remove(provider);
                    IdHash.Remove(provider.Id);
                }
            }
            // Sorting happens after the sweep, so the final order never holds removed providers.
            Sort();
            if (updatedDate == null) ProgressBar.Stop();
            DoEndUpdate();
        }

        /// <summary>
        /// Typed wrapper so the load loop gets a Provider back from the base Add.
        /// </summary>
        public Provider Add(int id, string name)
        {
            return Add<Provider>(id, name);
        }

        /// <summary>
        /// If the dialog reports a new entry, the whole list is reloaded and the entry is found by
        /// the name the dialog gives back. It returns null if the dialog is cancelled or the name
        /// is not found.
        /// </summary>
        public override int? ShowAddOnFly(string text)
        {
            if (AddOnFly.Show(text, ""))
            {
                Refresh();
                Provider found = FindByName<Provider>(AddOnFly.Key());
                if (found != null)
                {
                    return found.Id;
                }
            }
            return null;
        }

        public Provider FindById(int? id)
        {
            return FindById<Provider>(id);
        }

        /// <summary>
        /// Needs an exact name match. A null hospitalId matches only providers whose HospitalId is
        /// also null, because nullable ints compare equal when both are null.
        /// </summary>
        public Provider FindByNameAndHospital(string name, int? hospitalId)
        {
            return _list.OfType<Provider>().FirstOrDefault(p => p.Name == name && p.HospitalId == hospitalId);
        }

        public Provider FindByName(string name)
        {
            return FindByName<Provider>(name);
        }

        /// <summary>
        /// Compares trimmed and case-insensitive, and prefers an active provider over an inactive
        /// one. For example, " ab12 " finds an active "AB12" before an inactive one, and returns
        /// null if neither exists.
        /// </summary>
        public Provider FindByProviderNo(string providerNumber)
        {
            return _list.OfType<Provider>().FirstOrDefault(p => p.ProviderNumber.Trim().Equals(providerNumber.Trim(), StringComparison.OrdinalIgnoreCase) && p.Status == 0) ??
                  _list.OfType<Provider>()
                  .FirstOrDefault(p => p.ProviderNumber.Trim().Equals(providerNumber.Trim(), StringComparison.OrdinalIgnoreCase) && p.Status == 1);
        }

        /// <summary>
        /// Returns the override string, so a copy made by FilterInternal offers only the Status
        /// group.
        /// </summary>
        public override string AvailableFilterTypes()
        {
            return _availableFilterTypesOverride;
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name,Type,Description,Provider No";
        }

        /// <summary>
        /// Builds a new unsorted list in the order of the current List, keeping items for which the
        /// type and match pass. An unknown type or option keeps nothing. Most text cases try the
        /// regex from MatchesRegex against the upper-cased field first, then fall back to a prefix
        /// or contains test.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            if (type == "Location" || type == "At")
            {
                // Location and At text always starts with "@" before matching, e.g. "Main" becomes
                // "@Main".
                if (!match.StartsWith("@")) match = "@" + match;
            }
            // The country decides which number "Provider No" searches: AU uses ProviderNumber and
            // others use ProviderNZMC. ColumnNames labels the column the same way.
            string country = Property.Get("{CURRENTCOUNTRY}");
            Regex matchRE = MatchesRegex(match);
            Providers list = new Providers(null);
            foreach (Provider item in List)
            {
                bool ok = false;
                switch (type)
                {
                    case "Status":
                        switch (match)
                        {
                            case "Active":
                                ok = item.Status == 0;
                                break;
                            case "Inactive":
                                ok = item.Status == 1;
                                break;
                            case "All":
                                // "All" means status 0 or 1, which after Load is every provider
                                // still in the list.
                                ok = item.Status < 2;
                                break;
                        }
                        break;
                    case "Internal/External":
                        switch (match)
                        {
                            case "&All":
                                ok = true;
                                break;
                            case "&Internal":
                                ok = item.Internal;
                                break;
                            case "&External":
                                ok = !item.Internal;
                                break;
                        }
                        break;
                    case "Name":
                        // Commas are removed so a match can hit the start of any word. For "Smith,
                        // John" the text becomes "SMITH JOHN", so "jo" matches through " JO" and
                        // "smi" matches as a prefix.
                        ok = matchRE.IsMatch(item.Name.Trim().ToUpper()) || item.Name.Replace(",", "").Trim().ToUpper().StartsWith(match.ToUpper()) || item.Name.Replace(",", "").Trim().ToUpper().Contains(" " + match.ToUpper());
                        break;
                    case "Location":
                    case "At":
                        ok = matchRE.IsMatch(item.LocationDescription.ToUpper()) || item.LocationDescription.ToUpper().StartsWith(match.ToUpper());
                        break;
                    case "Type":
                        ok = matchRE.IsMatch(item.SpecialityDescription.ToUpper()) || item.SpecialityDescription.ToUpper().StartsWith(match.ToUpper());
                        break;
                    case "Provider No":
                        ok = country == "AU" ? item.ProviderNumber.ToUpper().StartsWith(match.ToUpper()) : item.ProviderNZMC.ToUpper().StartsWith(match.ToUpper());
                        break;
                    case "Mobile":
                        // Tries the full number (ISD+STD+mobile), then STD+mobile, then the mobile
                        // alone. A search typed with or without area or country codes can match.
                        ok = matchRE.IsMatch((item.MobileISD + item.MobileSTD + item.Mobile).Trim().ToUpper()) || (item.MobileISD + item.MobileSTD + item.Mobile).Trim().StartsWith(match, StringComparison.OrdinalIgnoreCase) || matchRE.IsMatch((item.MobileSTD + item.Mobile).Trim().ToUpper()) || (item.MobileSTD + item.Mobile).Trim().StartsWith(match, StringComparison.OrdinalIgnoreCase) || matchRE.IsMatch(item.Mobile.Trim().ToUpper()) || item.Mobile.Trim().StartsWith(match, StringComparison.OrdinalIgnoreCase);
                        break;
                    case "Address":
                        ok = matchRE.IsMatch(item.AddressDescription.ToUpper()) || item.AddressDescription.ToUpper().StartsWith(match.ToUpper());
                        break;
                    case "Postcode":
                        // Providers with no town never match a postcode search.
                        if (item.Town != null)
                        {
                            ok = matchRE.IsMatch(item.Town.Postcode) || item.Town.Postcode.StartsWith(match);
                        }
                        break;
                    case "Description":
                        ok = matchRE.IsMatch(item.Description.ToUpper()) || item.Description.ToUpper().Contains(match.ToUpper());
                        break;
                    case "Page Owner":
                        // Any match text holding a "y" selects page owners, and any text holding
                        // an "n" selects the rest. "Yes" picks owners only and "No" picks
                        // non-owners only.
                        if (item.Pageowner) { ok = match.ToLower().Contains("y"); } else { ok = match.ToLower().Contains("n"); }
                        break;
                    case "FHIRDirectoryID":
                        // Needs the whole ID, compared case-insensitively, not a prefix.
                        ok = item.FHIRDirectoryID.Equals(match, StringComparison.OrdinalIgnoreCase);
                        break;
                    case "HPI-I":
                        ok = item.ProviderHPINumber.ToUpper().StartsWith(match.ToUpper());
                        break;
                }
                // Items are added straight to List and IdHash, so no sort runs and the original
                // order stays.
                if (ok) { list.List.Add(item); list.IdHash.Add(item.Id, item); }
            }
            return list;
        }

        /// <summary>
        /// Keeps status-0 providers, or every provider when includeInactive is set. Of those, it
        /// keeps internal ones only if includeInternal is set and external ones only if
        /// includeExternal is set.
        /// </summary>
        public Providers FilterActiveInternalExternal(bool includeInactive, bool includeInternal, bool includeExternal)
        {
            Providers list = new Providers(null);
            foreach (Provider provider in List)
            {
                if ((provider.Status == 0) | includeInactive)
                {
                    if ((provider.Internal && includeInternal) || (!provider.Internal && includeExternal))
                    {
                        list.List.Add(provider);
                        list.IdHash.Add(provider.Id, provider);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Keeps internal providers of any status and limits the copy's filter choices to Status.
        /// </summary>
        public Providers FilterInternal()
        {
            Providers list = new Providers(null);
            foreach (Provider provider in List)
            {
                if (provider.Internal)
                {
                    list.List.Add(provider);
                    list.IdHash.Add(provider.Id, provider);
                }
            }
            list.AvailableFilterTypesOverride = "Status:Active,Inactive";
            return list;
        }

        /// <summary>
        /// When group restriction is on, it keeps internal providers of any status whose id is
        /// linked to the current security group in u_uoption. Otherwise it returns all internal
        /// providers, active and inactive.
        /// </summary>
        public Providers FilterForGroupSecurity()
        {
            if (UDFProperty.SecurityGroupRestrictFin())
            {
                List<int> providerIds = new List<int>();
                "select [fk_provider_providerid] from dbo.u_uoption where [fk_group_secgroupid] = @id".with("@id int", r =>
                {
                    providerIds.Add(r.to<int>("fk_provider_providerid"));
                }, UDFProperty.SecurityGroupId());
                Providers list = new Providers(null);
                foreach (Provider provider in _list)
                {
                    if (provider.Internal && providerIds.Contains(provider.Id.Value))
                    {
                        list.List.Add(provider);
                        list.IdHash.Add(provider.Id, provider);
                    }
                }
                return list;
            }
            else return FilterActiveInternalExternal(true, true, false);
        }

        /// <summary>
        /// An empty allowed list means any user may use the provider. The logged-in user's own
        /// provider is always kept, but only if it is internal.
        /// </summary>
        public Providers FilterMedicalAllowedForUser(int userId)
        {
            var loggedInProviderId = UDFProperty.LoggedInProviderId();
            Providers list = new Providers(null);
            foreach (Provider provider in List)
            {
                if (provider.Internal)
                {
                    if ((provider.AllowedMedicalUserIds.Count == 0 || provider.AllowedMedicalUserIds.Contains(userId)) || provider.Id == loggedInProviderId)
                    {
                        list.List.Add(provider);
                        list.IdHash.Add(provider.Id, provider);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same rule as the medical filter, but on the investigation list: an empty list allows
        /// everyone, and the logged-in provider is always kept.
        /// </summary>
        public Providers FilterInvestigationsAllowedForUser(int userId)
        {
            var loggedInProviderId = UDFProperty.LoggedInProviderId();
            Providers list = new Providers(null);
            foreach (Provider provider in List)
            {
                if (provider.Internal)
                {
                    if ((provider.AllowedInvestigationUserIds.Count == 0 || provider.AllowedInvestigationUserIds.Contains(userId)) || provider.Id == loggedInProviderId)
                    {
                        list.List.Add(provider);
                        list.IdHash.Add(provider.Id, provider);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Starts from the group-security set, then keeps active internal providers that either
        /// have no charges provider or point to themselves. Providers whose charges are taken from
        /// another provider are left out.
        /// </summary>
        public Providers FilterForSetupCharges()
        {
            Providers list = new Providers(null);
            foreach (Provider provider in FilterForGroupSecurity())
            {
                if (provider.Internal)
                {
                    if (provider.Status == 0)
                    {
                        if (!provider.ChargesProviderId.HasValue || provider.ChargesProviderId == provider.Id)
                        {
                            list.List.Add(provider);
                            list.IdHash.Add(provider.Id, provider);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Keeps active providers whose type's Flavour equals the given text exactly; providers
        /// with no type are skipped.
        /// </summary>
        public Providers FilterByFlavour(string flavour)
        {
            Providers list = new Providers(null);
            foreach (Provider provider in List)
            {
                if (provider.Status == 0)
                {
                    if (provider.ProviderType != null && provider.ProviderType.Flavour == flavour)
                    {
                        list.List.Add(provider);
                        list.IdHash.Add(provider.Id, provider);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Matches the organisation id against either the practice id or the hospital id. The
        /// HasValue check stops a null org id from matching providers that simply have no hospital.
        /// </summary>
        public Providers FilterForHealthcareOrganisation(int? healthcareOrgId, bool showInactive)
        {
            Providers list = new Providers(null);
            foreach (Provider provider in _list)
            {
                if ((provider.Status == 0) | showInactive)
                {
                    if ((provider.Practice != null && provider.Practice.Id == healthcareOrgId) || (provider.HospitalId.HasValue && provider.HospitalId == healthcareOrgId))
                    {
                        list.List.Add(provider);
                        list.IdHash.Add(provider.Id, provider);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Offers active external providers not already attached to that practice, including those
        /// with no practice at all.
        /// </summary>
        public Providers FilterForAddToPractice(int practiceId)
        {
            Providers list = new Providers(null);
            foreach (Provider provider in List)
            {
                if (provider.Status == 0)
                {
                    if (!provider.Internal)
                    {
                        if (provider.Practice == null || !(provider.Practice.Id == practiceId))
                        {
                            list.List.Add(provider);
                            list.IdHash.Add(provider.Id, provider);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Offers active external providers that have no practice yet.
        /// </summary>
        public Providers FilterForAddToHealthcareOrganisation()
        {
            Providers list = new Providers(null);
            foreach (Provider provider in List.Cast<Provider>().Where(p => !p.Internal && p.Status == 0 && p.Practice == null))
            {
                list.List.Add(provider);
                list.IdHash.Add(provider.Id, provider);
            }
            return list;
        }

        /// <summary>
        /// Picks providers with at least one u_medical row whose name contains "Op" but neither
        /// "Pre" nor "Post". The copy starts with an entry of id 0 named "All", followed by the
        /// matches in List order.
        /// </summary>
        public Providers FilterForCataractAudit()
        {
            List<int> providerIds = new List<int>();
            "\r\n                select distinct [providerid]\r\n                from dbo.u_provider inner join dbo.u_medical on u_provider.[providerid] = u_medical.[fk_provider_providerid]\r\n                where u_medical.[mdname] like '%Op%' and u_medical.[mdname] not like '%Pre%' and u_medical.[mdname] not like '%Post%'\r\n            ".with("", r =>
            {
                providerIds.Add(r.to<int>("providerid"));
            });
            Providers list = new Providers(null);
            list.Add(0, "All");
            foreach (Provider provider in List)
            {
                if (providerIds.Contains(provider.Id.Value))
                {
                    list.List.Add(provider);
                    list.IdHash.Add(provider.Id, provider);
                }
            }
            return list;
        }

        /// <summary>
        /// Order keys, one after another: internal before external, then Name plus UniquePersonId,
        /// then primary before non-primary, then location text, then id. For example, internal
        /// "Brown, Ann" comes before external "Adams, Bob". Negating CompareTo puts true ahead of
        /// false for the two flags.
        /// </summary>
        public override void Sort()
        {
            _list.Sort((x, y) =>
{
    Provider xp = (Provider)x, yp = (Provider)y;
    int result = -(xp.Internal.CompareTo(yp.Internal));
    if (result == 0) result = (xp.Name + xp.UniquePersonId).CompareTo(yp.Name + yp.UniquePersonId);
    if (result == 0) result = -(xp.Primary.CompareTo(yp.Primary));
    if (result == 0) result = (xp.LocationDescription ?? "").CompareTo(yp.LocationDescription ?? "");
    if (result == 0) result = (x.Id ?? 0).CompareTo(y.Id ?? 0);
    return result;
});

            // Raised after every sort so bound views redraw in the new order.
            DoDataChanged();
        }

        //Sort providers by name and uniquepersonid for use in the provider list only.
        //Does not change any logic related to preset order of internal providers.
        public void SortAllProviders()
        {
            _list.Sort((x, y) =>
            {
                // Same keys as Sort, but without the internal-first key. So external "Adams, Bob"
                // comes before internal "Brown, Ann" here.
                Provider xp = (Provider)x, yp = (Provider)y;
                int result = 0;
                if (result == 0) result = (xp.Name + xp.UniquePersonId).CompareTo(yp.Name + yp.UniquePersonId);
                if (result == 0) result = -(xp.Primary.CompareTo(yp.Primary));
                if (result == 0) result = (xp.LocationDescription ?? "").CompareTo(yp.LocationDescription ?? "");
                if (result == 0) result = (x.Id ?? 0).CompareTo(y.Id ?? 0);
                return result;
            });
            DoDataChanged();
        }

        /// <summary>
        /// Modes 1 to 4, 6 and 7 each have their own set, and any other mode, e.g. 5, gets the
        /// default three. The provider-number header reads "Provider No" for AU and "NZMC No"
        /// otherwise.
        /// </summary>
        public override string[] ColumnNames(int columnMode)
        {
            string country = Property.Get("{CURRENTCOUNTRY}");
            switch (columnMode)
            {                
                case 1:
                    return new string[] { "Name", "At", "Type", country == "AU" ? "Provider No" : "NZMC No", "Mobile", "Address" };
                    
                case 2:
                    return new string[] { "", "Name", "At", "Type", country == "AU" ? "Provider No" : "NZMC No", "Mobile", "Address", "Postcode" };
                    
                case 3:
                    return new string[] { "Name", "Facility/Unit", "Type", country == "AU" ? "Provider No" : "NZMC No", "Mobile", "Address" };
                    
                case 4:
                    return new string[] { "", "Name", "At", "Type", country == "AU" ? "Provider No" : "NZMC No", "Mobile", "Address", "Postcode", "Page Owner" };
                    
                case 6:
                    return new string[] { "", "Sync", "Name", "At", "Type", country == "AU" ? "Provider No" : "NZMC No", "Mobile", "Address", "Postcode", "Page Owner" };
                    
                case 7:
                    return new string[] { "Linked", "Name", "Type", country == "AU" ? "Provider No" : "NZMC No",  "Address", "FHIR Id" };
                    
                default:
                    return new string[] { "Name", "Type", "Description" };
                    
            }
        }

        /// <summary>
        /// For each mode, there is one width for each header that ColumnNames gives that mode. In
        /// mode 4, for example, the nine widths pair with "" through "Page Owner".
        /// </summary>
        public override int[] ColumnWidths(int columnMode)
        {
            switch (columnMode)
            {
                case 2:
                    return new int[] { 20, 145, 90, 75, 65, 65, 190, 50 };
                case 1:
                    return new int[] { 120, 100, 100, 60, 65, 190 };
                case 3:
                    return new int[] { 250, 150, 150, 120, 120, 400 };
                case 4:
                    return new int[] { 30, 200, 236, 120, 100, 100, 300, 70, 60 };
                case 6:
                    return new int[] { 30, 40, 200, 236, 120, 100, 100, 300, 70, 60 };
                case 7:
                    return new int[] { 50, 300, 150, 150, 500, 70 };
                default:
                    return new int[] { 200, 200, 300 };
            }
        }

        /// <summary>
        /// The blank first header in modes 2, 4 and 6 is the Expand column. "Sync" in mode 6 and
        /// "Linked" in mode 7 are Image columns.
        /// </summary>
        public override ColumnType[] ColumnTypes(int columnMode)
        {
            switch (columnMode)
            {
                case 2:
                    return new ColumnType[] { ColumnType.Expand, ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.Text };                   
                case 1:                        
                case 3:
                    return new ColumnType[] { ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.Text };
                case 4:
                    return new ColumnType[] { ColumnType.Expand, ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.Text,  ColumnType.Text, ColumnType.Text };
                case 6:
                    return new ColumnType[] { ColumnType.Expand, ColumnType.Image, ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.Text };
                case 7:
                    return new ColumnType[] { ColumnType.Image, ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.Text, ColumnType.Text };
                default:
                    return new ColumnType[] { ColumnType.Text, ColumnType.Text, ColumnType.Text };
                    
            }
        }

        /// <summary>
        /// The colour comes from the provider at row j; i is not used. Values of 0 or more fall
        /// back to the window colour, and only negative values are built with FromArgb. A negative
        /// value is how an ARGB number with its top alpha bit set reads as a signed int.
        /// </summary>
        public override Colour GetBackColour(int i, int j)
        {
            int nativeColor = ((Provider)List[j]).BackColor;
            return nativeColor >= 0 ? SystemColours.Window : Colour.FromArgb(nativeColor);

        }
        /// <summary>
        /// Same rule as the back colour, falling back to the window text colour.
        /// </summary>
        public override Colour GetForeColour(int i, int j)
        {
            int nativeColor = ((Provider)List[j]).ForeColor;
            return nativeColor >= 0 ? SystemColours.WindowText : Colour.FromArgb(nativeColor);
        }
        public override float[] GetTabStops()
        {
            float[] tabs = new float[3];
            tabs[0] = 150;
            tabs[1] = 130;
            tabs[2] = 100;
            return tabs;
        }

        /// <summary>
        /// Builds a tree-style view keyed on Name plus UniquePersonId. The first pass adds every
        /// primary provider as a header. The second pass hangs non-primary providers under a header
        /// with the same key, or makes them headers of their own. All primaries come first in the
        /// result, then the non-primary rows in List order.
        /// </summary>
        public Providers Grouped()
        {
            Providers list = new Providers(null);
            Dictionary<string, Provider> nameLoc = new Dictionary<string, Provider>();
            foreach (Provider item in List)
            {
                if (item.Primary)
                {
                    list.List.Add(item);
                    list.IdHash.Add(item.Id, item);
                    // If two primaries share a key, both are listed as headers, but only the first
                    // one collects children.
                    if (!nameLoc.ContainsKey(item.Name + item.UniquePersonId))
                    {
                        nameLoc.Add(item.Name + item.UniquePersonId, item);
                    }
                    item.Header = true;
                    item.Single = true;
                }
            }
            foreach (Provider item in List)
            {
                if (!item.Primary)
                {
                    if (nameLoc.ContainsKey(item.Name + item.UniquePersonId))
                    {
                        Provider head = nameLoc[item.Name + item.UniquePersonId];
                        item.Header = false;
                        item.Single = false;
                        // A header with at least one child stops being Single, even when it is
                        // collapsed and the child is not listed.
                        head.Single = false;
                        // Children are listed only under an expanded header, so toggling Expanded
                        // and calling Grouped again shows or hides them.
                        if (head.Expanded)
                        {
                            list.List.Add(item);
                            list.IdHash.Add(item.Id, item);
                        }
                    }
                    else
                    {
                        list.List.Add(item);
                        list.IdHash.Add(item.Id, item);
                        // A non-primary provider with no primary becomes the header for later
                        // non-primaries with the same key.
                        nameLoc.Add(item.Name + item.UniquePersonId, item);
                        item.Header = true;
                        item.Single = true;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Looks in the shared All list, not this instance, and matches providers whose
        /// ProviderNumber shares the same left(6) part. The result includes the given provider if
        /// it is in All, and is empty when provider is null.
        /// </summary>
        public List<int?> GetProviderIdsOfSameProviderNum(Provider provider)
        {
            List<int?> providerIds = new List<int?>();
            if (provider != null)
            {
                providerIds = All.OfType<Provider>().Where(p => p.ProviderNumber.left(6) == provider.ProviderNumber.left(6)).Select(p => p.Id).ToList();
            }
            return providerIds;
        }

        /// <summary>
        /// Returns the first active, preset, external provider in list order, or null when there is
        /// none.
        /// </summary>
        public int? GetPresetExternalProvider()
        {
            return List.Cast<Provider>().Where(p => p.Status == 0 && p.Preset == 1 && !p.Internal)?.FirstOrDefault()?.Id;
        }

        /// <summary>
        /// Internal presets are ordered by status so an active one beats an inactive one. OrderBy
        /// keeps list order among equal statuses, and the result is null when there is no preset.
        /// </summary>
        public int? GetPresetInternalProvider()
        {
            return List.Cast<Provider>().Where(p => p.Preset == 1 && p.Internal).OrderBy(p => p.Status)?.FirstOrDefault()?.Id;
        }

        /// <summary>
        /// Keeps only active providers whose name and UniquePersonId both match exactly, i.e. the
        /// rows Grouped would put under one header.
        /// </summary>
        public Providers GetAllSameName(string providerName, string providerUniquePersonId)
        {
            Providers list = new Providers(null);
            foreach (Provider item in List)
            {
                if (item.Status == 0)
                {
                    if (item.Name == providerName && item.UniquePersonId == providerUniquePersonId)
                    {
                        list.List.Add(item);
                        list.IdHash.Add(item.Id, item);
                    }
                }
            }
            return list;
        }

    }
}
