// Stand-in for the app's back-office server: the station data the app downloads when it syncs
// (stations, users, options, accounts, customers, groups, materials, currencies, print settings,
// offers), the device binding and the customer and address calls. Every reply is read from the store.
using System.IO.Compression;
using System.Text.Json.Nodes;
using static BackOffice.Store;

namespace BackOffice
{
	public static partial class Routes
	{
		static Dictionary<string, Func<Req, object>> map = new Dictionary<string, Func<Req, object>>(StringComparer.OrdinalIgnoreCase);

		static void On(string path, Func<Req, object> handler) => map[path] = handler;

		/// <summary>Rows of an entity for the station named by the query value.</summary>
		static void List(string path, string entity, string stationQuery) => On(path, r => ForStation(entity, r.Q(stationQuery)));

		static IEnumerable<JsonObject> Rows(JsonNode o, string field) => (Get(o, field) as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

		static JsonObject Station(string guid) => Find("PosCard", "Guid", guid);

		static IEnumerable<JsonObject> Users(string station, bool supervisors) => ForStation("PosEmployee", station).Where(e => B(e, "IsSuperVisor") == supervisors);

		static IEnumerable<JsonObject> Permissions(string station, bool supervisors)
		{
			var users = Users(station, supervisors).Select(e => S(e, "Guid")).ToHashSet();
			return All("EmployeePermission").Where(p => users.Contains(S(p, "EmployeeGUID")));
		}

		static IEnumerable<JsonObject> Customers(string station, bool suppliers) => ForStation("Customer", station).Where(c => B(c, "IsSupplier") == suppliers);

		static IEnumerable<JsonObject> Addresses(string station, bool suppliers)
		{
			var owners = Customers(station, suppliers).Select(c => S(c, "GUID")).ToHashSet();
			return All("CustomerAddressModel").Where(a => owners.Contains(S(a, "CustomerGUID")));
		}

		static IEnumerable<JsonObject> ChildAccounts(string parent) => Where("AccountViewModel", "ParentGuid", parent);

		/// <summary>
		/// Per device, the groups and materials it already holds ("Group:C", "Material:U" ...). A
		/// row's seed-only "Action" says whether it is new ("C", the default) or modified ("U").
		/// </summary>
		static readonly Dictionary<string, HashSet<string>> delivered = new Dictionary<string, HashSet<string>>();

		static HashSet<string> Delivered(string device, string entity, string action)
		{
			var key = device + "/" + entity + ":" + action;
			if (!delivered.TryGetValue(key, out var set)) delivered[key] = set = new HashSet<string>();
			return set;
		}

		static string ActionOf(JsonObject row) => S(row, "Action") == "" ? "C" : S(row, "Action");

		/// <summary>The station's rows of the asked actions (strFld1: "C", "U" or "CU") the device has not taken yet.</summary>
		static List<JsonObject> Pending(Req r, string entity, string key) => ForStation(entity, r.B("PosGuid"))
			.Where(o => r.B("strFld1").Contains(ActionOf(o)) && !Delivered(r.B("DeviceId"), entity, ActionOf(o)).Contains(S(o, key))).ToList();

		/// <summary>One page (intFld1 rows, page intFld2) of the pending rows; an empty page ends the app's loop.</summary>
		static IEnumerable<JsonObject> NewList(Req r, string entity, string key) => Pending(r, entity, key).Skip(I(r.Body, "intFld1") * I(r.Body, "intFld2")).Take(I(r.Body, "intFld1"));

		static bool MarkDelivered(Req r, string entity, string key, IEnumerable<JsonObject> rows)
		{
			foreach (var o in rows)
				Delivered(r.B("DeviceId"), entity, ActionOf(o)).Add(S(o, key));
			return true;
		}

		/// <summary>A seed "Picture" row (Guid of its owner, Png in base64); no row gives an empty body.</summary>
		static byte[] Png(string id)
		{
			var p = Find("Picture", "Guid", id);
			return p == null ? Array.Empty<byte>() : Convert.FromBase64String(S(p, "Png"));
		}

		/// <summary>One picture by id, or, with PageSize, a page of a station's rows as a ZIP of their pictures named by key.</summary>
		static void Pictures(string controller, string entity = null, string key = null) => On(controller + "/GetImage", r =>
		{
			if (r.Q("PageSize") == "")
				return Png(r.Q("id"));
			var size = int.Parse(r.Q("PageSize"));
			using var zip = new MemoryStream();
			using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
				foreach (var row in ForStation(entity, r.Q("id")).Skip(size * int.Parse(r.Q("PageIndex"))).Take(size))
				{
					var png = Png(S(row, key));
					if (png.Length == 0) continue;
					using var entry = archive.CreateEntry(S(row, key) + ".png").Open();
					entry.Write(png);
				}
			return zip.ToArray();
		});

		public static Dictionary<string, Func<Req, object>> Map()
		{
			On("Common/IsAvailable", r => true);

			// Device binding: the stations offered to a device, binding it to one, marking it active.
			On("device/getpos", r => All("PosCard").Select(p =>
			{
				var c = p.DeepClone().AsObject();
				var open = OpenShifts(S(p, "Guid")).ToList();
				Set(c, "OnlineMode", I(p, "DataTransferMode") == 0);
				Set(c, "OpenShiftCount", open.Count);
				Set(c, "OpenShiftSameDeviceCount", open.Count(s => Is(s, "DeviceID", r.B("DeviceIdentifier"))));
				return c;
			}));
			On("device/register", r =>
			{
				var station = Station(r.B("PosStationGuid"));
				if (station != null)
					Put("Device", "DeviceIdentifier", new JsonObject { ["DeviceIdentifier"] = r.B("DeviceIdentifier"), ["PosStationGuid"] = r.B("PosStationGuid") });
				return new { StatusCode = station != null ? "200" : "404", statusText = station != null ? "OK" : "NotFound", ErrorNo = 0, Description = station != null ? "" : "Unknown station", Data = station != null };
			});
			On("device/SetDeviceIsActive", r =>
			{
				foreach (var d in Where("Device", "DeviceIdentifier", r.B("DeviceId")))
					Set(d, "ActiveStation", r.B("PosGuid"));
				return true;
			});

			// Station
			On("POSShifts/GetPosInfo", r => Station(r.Q("posGuid")));
			List("POSOptions/GetAllPOSOptions", "Options", "id");
			On("POSOptions/GetReturnedSalesOptions", r => Find("ReturenedSalesOptions", "StationGUID", r.Q("posGuid")));
			On("POSOptions/GetOrdersOptions", r => Find("OrdersOptions", "StationGUID", r.Q("posGuid")));
			On("Shop/GetShopInfo", r => ForStation("ShopInfo", r.Q("stationGUID")).FirstOrDefault());
			On("Shop/GetOrderAssociatedShops", r => Where("OrderAssociatedShop", "ShopGUID", r.Q("shopGUID")));
			On("Shop/GetShopRelatedDeliveryAreas", r => Where("ShopRelatedDeliveryArea", "ShopGUID", r.Q("shopGUID")));
			On("Accounts/GetCloseShiftDifferencesAccount", r => Find("AccountViewModel", "AccountGuid", S(Station(r.Q("stationGUID")), "CloseShiftDifferencesAccGUID")));

			// Users: login is checked by the app against these rows; the counts must match the rows.
			On("POSEmployees/GetAllPOSUsers", r => Users(r.Q("id"), false));
			On("POSEmployees/GetAllSuperVisors", r => Users(r.Q("id"), true));
			On("EmployeePermissions/GetEmployeePermissions", r =>
			{
				var rows = Permissions(r.Q("posGuid"), false).ToList();
				return new { EmployeesPermissions = rows, SyncedEmployeesPermissionsCount = rows.Count };
			});
			On("EmployeePermissions/GetSuperVisorPermissions", r =>
			{
				var rows = Permissions(r.Q("posGuid"), true).ToList();
				return new { SuperVisorsPermissions = rows, SyncedSuperVisorsPermissionsCount = rows.Count };
			});

			// Bills, orders, general
			List("BillTypes/GetByPOS", "BillType", "posGuid");
			On("BillTypes/GetBillTypes", r => Find("BillType", "GUID", r.Q("billTypeGuid")));
			List("POSShifts/GetGCCTaxCode", "GCCTaxCode", "posGuid");
			List("POSShifts/GetGCCLocation", "GCCTaxLocation", "posGuid");
			List("StationReturnCouponSettings/GetRelatedReturnCouponSettings", "StationReturnCouponSetting", "stationGuid");
			List("DeliveryAreas/GetDeliveryAreas", "DeliveryArea", "posGuid");
			On("DeliveryAreas/IsAreaDefined", r => DeliveryArea(r) != null);
			On("DeliveryAreas/GetDeliveryFee", r => D(DeliveryArea(r), "DeliveryFee"));
			On("CodingInfo/GetCodingInfo", r => Find("CodingInfoModel", "StationGuid", r.Q("stationGuid")));
			List("BankCards/GetRelatedBankCards", "BankCard", "posGuid");
			List("Salesman/GetPOSSalesmen", "Salesman", "StationGUID");
			foreach (var e in new[] { "Segment", "SegmentElement", "MaterialSegment", "MaterialSegmentElement", "MaterialElement" })
				List("MatSegmentation/Get" + e + "s", e, "stationGuid");

			// Customers, suppliers, addresses, accounts
			On("TableFields/GetTableFldsName", r => All("TableField").Where(f => S(f, "IsRTL") == "" || Is(f, "IsRTL", r.Q("isRTL"))));
			List("Address/GetArea", "AreaModel", "stationGUID");
			List("Address/GetCity", "CityModel", "stationGUID");
			List("Address/GetCountry", "CountryModel", "stationGUID");
			On("Address/GetCustomerAddresses", r => Addresses(r.Q("stationGUID"), false));
			On("Address/GetSupplierAddresses", r => Addresses(r.Q("stationGUID"), true));
			On("Address/CheckDuplicateAddressName", r =>
			{
				var others = Where("CustomerAddressModel", "CustomerGUID", r.Q("customerGuid")).Where(a => !Is(a, "Guid", r.Q("customerAddressGuid"))).ToList();
				return others.Any(a => Is(a, "Name", r.Q("name"))) ? 1 : r.Q("latinName") != "" && others.Any(a => Is(a, "LatinName", r.Q("latinName"))) ? 2 : 0;
			});
			On("Address/SaveCustomerAddresses", r =>
			{
				foreach (var a in r.Body.AsArray().OfType<JsonObject>())
					Put("CustomerAddressModel", "Guid", a);
				return true;
			});
			On("Customers/GetAllCustomers", r => Customers(r.Q("posGuid"), false));
			On("Customers/GetAllSuppliers", r => Customers(r.Q("posGuid"), true));
			On("Customers/GetCustomer", r => Find("Customer", "GUID", r.Q("customerGuid")));
			On("Customers/GetCustomerBalance", r => CustomerBalance(r.Q("customerGuid")));
			On("Customers/IsThereReasonExistInBlacklist", r => S(Find("Customer", "GUID", r.Q("customerGuid")), "BlacklistReason"));
			On("Customers/AllowManyCustForAcc", r => Setting("AllowManyCustForAcc")?.GetValue<bool>() ?? false);
			On("Customers/IsMainAccount", r => ChildAccounts(r.Q("accountGuid")).Any());
			On("Customers/AddOrUpdateCustomer", r =>
			{
				var customer = Get(r.Body, "Customer") as JsonObject;
				var guid = S(customer, "GUID");
				if (customer == null || guid == "")
					return 0;
				if (S(customer, "CustomerName") == "")
					return 5;
				if (All("Customer").Any(c => Is(c, "CustomerName", S(customer, "CustomerName")) && !Is(c, "GUID", guid)))
					return 2;
				var stored = Find("Customer", "GUID", guid);
				var row = Put("Customer", "GUID", customer);
				Set(row, "Stations", stored != null && Get(stored, "Stations") != null ? Get(stored, "Stations").DeepClone() : new JsonArray(r.B("StationGuid")));
				return 1;
			});
			On("Accounts/GetPosChildrenAccounts", r => ChildAccounts(r.Q("parentAccount")));
			On("Accounts/GetPosCreditOrDebitAccountsChildren", r => ChildAccounts(r.Q("parentAccount")));
			// The station's own accounts: those its POS card names (central, debit, credit, shift control ...) or that name the station.
			On("Accounts/GetPosAccounts", r =>
			{
				var named = Station(r.Q("posGuid"))?.Select(p => Text(p.Value)).ToHashSet() ?? new HashSet<string>();
				return All("AccountViewModel").Where(a => named.Contains(S(a, "AccountGuid")) || Get(a, "Stations") != null && InStation(a, r.Q("posGuid")));
			});
			On("Accounts/GetCurrencyAccounts", r =>
			{
				var ids = ForStation("CurrencyItem", r.Q("posGuid")).SelectMany(c => new[] { S(c, "CentralBoxAccGUID"), S(c, "FloatCachAccGUID") }).ToHashSet();
				return All("AccountViewModel").Where(a => ids.Contains(S(a, "AccountGuid")));
			});

			// Groups and materials: full lists, then what is new or modified for the device, paged.
			On("Materials/CheckMatPrices", r => Station(r.Q("id")) != null);
			On("POSRelatedGroups/GetAllGroups", r => ForStation("Group", r.Q("id")));
			List("POSRelatedGroups/GetCollectiveGroupsDetails", "CollectiveGroup", "posGuid");
			List("POSRelatedGroups/GetCollectiveGroupItem", "CollectiveGroupItemModel", "id");
			On("POSRelatedGroups/GetGroupNewList", r => NewList(r, "Group", "GroupGuid"));
			On("POSRelatedGroups/UpdateGroupSyncStatus", r => MarkDelivered(r, "Group", "GroupGuid", Pending(r, "Group", "GroupGuid")));
			On("Materials/GetAllMaterials", r =>
			{
				var size = I(r.Body, "intFld1");
				var page = ForStation("Material", r.B("PosGuid")).Skip(size * I(r.Body, "intFld2")).Take(size).ToList();
				MarkDelivered(r, "Material", "GUID", page);
				return new { Materials = page, SyncedMaterialCount = page.Count };
			});
			On("Materials/GetMaterialNewList", r => NewList(r, "Material", "GUID"));
			On("Materials/UpdateMaterialSyncStatus", r => MarkDelivered(r, "Material", "GUID", Pending(r, "Material", "GUID")));
			List("Materials/GetRelatedMaterialsBarcodes", "MatExBarcode", "posGuid");
			List("Materials/GetCrossSaleMaterials", "CrossSaleMaterial", "posGuid");
			List("Materials/GetUpSaleMaterials", "UpSaleMaterial", "posGuid");

			// Currencies, print settings, offers
			List("Currencies/GetRelatedCurrencies", "CurrencyItem", "posGuid");
			List("RelatedPrintDesigns/GetRelatedPrintDesigns", "RelatedPrintDesign", "id");
			On("RelatedPrintDesigns/GetAllPrintDesignsType", r => All("PrintDesignsType"));
			List("RelatedAdditionalCopyPrintSettings/GetRelatedAdditionalCopyPrintSettings", "RelatedAdditionalCopyPrintSetting", "id");
			On("RelatedAdditionalCopyPrintSettings/UpdateAdditionalCopyPrintState", r =>
			{
				foreach (var s in r.Body.AsArray().OfType<JsonObject>())
					foreach (var stored in Where("RelatedAdditionalCopyPrintSetting", "GUID", S(s, "GUID")))
						Set(stored, "UsedByPOSPrinter", Get(s, "UsedByPOSPrinter")?.DeepClone());
				return true;
			});
			List("SpecialOffer/GetRelatedSpecialOffers", "SpecialOffer", "stationGuid");
			On("SpecialOffer/UpdateOfferSyncState", r =>
			{
				foreach (var p in r.Body.AsArray().OfType<JsonObject>())
					All("SpecialOfferParameters").Add(p.DeepClone().AsObject());
				return true;
			});
			On("SpecialOffer/GetAvailableOfferQty", r => D(Find("SpecialOffer", "GUID", r.Q("offerGuid")), "MaxQty") - OfferItems(r.Q("offerGuid")).Sum(i => D(i, "Qty")));
			// Read by the app as the count of applications still available: the offer's ExpireQty less those made.
			On("SpecialOffer/GetCountOfOfferApplied", r => I(Find("SpecialOffer", "GUID", r.Q("offerGuid")), "ExpireQty") - OfferItems(r.Q("offerGuid")).Sum(i => Math.Max(1, I(i, "NumberOfSpecialOfferApplied"))));

			Pictures("POSShifts");
			Pictures("BankCards");
			Pictures("RelatedPrintDesigns");
			Pictures("Materials", "Material", "GUID");
			Pictures("POSRelatedGroups", "Group", "GroupGuid");
			Pictures("Currencies", "CurrencyItem", "CurGUID");

			MapShifts();
			MapTickets();
			return map;
		}

		static JsonObject DeliveryArea(Req r)
		{
			var areas = ForStation("DeliveryArea", r.Q("posGuid")).ToList();
			return areas.FirstOrDefault(a => Is(a, "AreaGUID", r.Q("areaGuid"))) ?? areas.FirstOrDefault(a => S(a, "AreaGUID") == "");
		}

		/// <summary>Items of paid tickets sold under a special offer.</summary>
		static IEnumerable<JsonObject> OfferItems(string offer) =>
			All("TicketModel").Where(t => S(t, "State") == "0").SelectMany(t => Rows(t, "TicketItems")).Where(i => Is(i, "SpecialOfferGUID", offer));

		/// <summary>
		/// The seed balance (Debit - Credit) plus what the customer owes on paid tickets (the part
		/// not collected) and the customer's external operations (a payment to the customer raises it).
		/// </summary>
		static double CustomerBalance(string customer)
		{
			if (customer == "") return 0;
			var c = Find("Customer", "GUID", customer);
			var tickets = All("TicketModel").Where(t => Is(t, "CustomerGUID", customer) && S(t, "State") == "0")
				.Sum(t => (I(t, "Type") == 1 || I(t, "Type") == 2 ? -1 : 1) * D(t, "LaterValue"));
			var operations = All("ExternalOperationModel").Where(e => Is(e, "CustomerGUID", customer) && I(e, "State") == 0)
				.Sum(e => (B(e, "IsPayment") ? 1 : -1) * D(e, "Amount") * (D(e, "CurrencyValue") == 0 ? 1 : D(e, "CurrencyValue")));
			return D(c, "Debit") - D(c, "Credit") + tickets + operations;
		}
	}
}
