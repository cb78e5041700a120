// Stand-in for the app's back-office server: what the app posts during a shift (tickets and orders,
// their events, external operations, return coupons, supervisor permissions) and the replies built
// from them (next numbers, opened tickets, orders, drivers' trips, coupons, serial numbers, reports).
using System.Globalization;
using System.Text.Json.Nodes;
using static BackOffice.Store;

namespace BackOffice
{
	public static partial class Routes
	{
		static readonly string[] ticketStates = { "New", "Paid", "Opened", "Canceled", "Refund", "Deleted", "Waiting", "Assigned", "InDelivery", "EnRoute" };
		static readonly string[] ticketTypes = { "Sales", "Purchases", "ReturnedSales", "ReturnedPurchases", "SalesOrderDelivery", "SalesOrderPickup" };
		static readonly string[] orderEvents = { "None", "AddOrder", "GetDownPayment", "DownPaymentBack", "GetDriverPayment", "DriverPaymetnBack", "AssignToDriver", "ToWaiting", "StartDelivery", "CancelOrder", "Delivered", "ClosingOut", "CollectFromDriver", "SettlementDriverPayment", "SettlementDownPayment" };

		/// <summary>An enum value the app sends by member name (or number).</summary>
		static int EnumValue(string text, string[] names, int first = 0) =>
			int.TryParse(text, out var n) ? n : Array.FindIndex(names, s => s.Equals(text, StringComparison.OrdinalIgnoreCase)) + first;

		static JsonObject Ticket(string guid) => Find("TicketModel", "Guid", guid);
		static JsonObject OrderInfo(JsonObject ticket) => Get(ticket, "OrderInfo") as JsonObject;
		static string StationOf(JsonObject ticket) => S(OrderInfo(ticket), "StationGUID") != "" ? S(OrderInfo(ticket), "StationGUID") : S(Shift(S(ticket, "ShiftGUID")), "StationGUID");
		/// <summary>Order tickets (an order type, or a sales-order ticket type, with their OrderInfo) of a station, or of all when "".</summary>
		static IEnumerable<JsonObject> Orders(string station) => All("TicketModel").Where(t => OrderInfo(t) != null && (I(t, "OrderType") != 0 || I(t, "Type") >= 4) && (station == "" || StationOf(t) == station));
		static IEnumerable<int> OrderNumbers(string station) => Orders(station).Select(t => I(OrderInfo(t), "Number"));
		static IEnumerable<JsonObject> Body(Req r) => r.Body.AsArray().OfType<JsonObject>();
		static string Name(JsonObject row) => S(row, "Name");

		/// <summary>
		/// Stores a ticket with the return coupon or card it issues, and answers with a
		/// ReturnCouponResultStatus: 2 saved, 4 when its shift is unknown or closed, 3 when it
		/// spends a coupon another paid ticket has spent.
		/// </summary>
		static int SaveTicket(JsonObject ticket)
		{
			var shift = Shift(S(ticket, "ShiftGUID"));
			if (shift == null || S(shift, "CloseDate") != "")
				return 4;
			var spent = Rows(ticket, "ReturnCouponPaymentMethods").Where(p => B(p, "IsReceipt")).Select(p => S(p, "ReturnCouponGUID")).ToHashSet();
			if (All("TicketModel").Any(t => !Is(t, "Guid", S(ticket, "Guid")) && S(t, "State") == "0" && Rows(t, "ReturnCouponPaymentMethods").Any(p => B(p, "IsReceipt") && spent.Contains(S(p, "ReturnCouponGUID")))))
				return 3;
			// A return from a sale, once paid, counts its quantities as returned on the sale's items.
			if (I(ticket, "Type") == 2 && S(ticket, "State") == "0" && S(Ticket(S(ticket, "Guid")), "State") != "0" && Ticket(S(ticket, "RelatedFrom")) is JsonObject sale)
				foreach (var item in Rows(ticket, "TicketItems"))
					if (Rows(sale, "TicketItems").FirstOrDefault(i => Is(i, "MatGUID", S(item, "MatGUID"))) is JsonObject sold)
						Set(sold, "ReturnedQty", D(sold, "ReturnedQty") + D(item, "Qty"));
			// An order takes one number for the ticket and its OrderInfo.
			if (I(ticket, "OrderType") != 0 && !B(ticket, "IsClosingOut") && OrderInfo(ticket) is JsonObject info && I(info, "Number") == 0)
				Set(info, "Number", I(ticket, "Number"));
			Put("TicketModel", "Guid", Untracked(ticket));
			foreach (var coupon in new[] { "ReturnCoupon", "ReturnCard" }.Select(f => Get(ticket, f)).OfType<JsonObject>())
				Put("POSSDReturnCoupon", "GUID", coupon);
			return 2;
		}

		/// <summary>The app's change tracking (TrackChange on the ticket and each of its parts) is its own state: it is not kept.</summary>
		static JsonNode Untracked(JsonNode n)
		{
			if (n is JsonObject o)
			{
				o.Remove("TrackChange");
				foreach (var p in o) Untracked(p.Value);
			}
			else if (n is JsonArray a)
				foreach (var e in a) Untracked(e);
			return n;
		}

		/// <summary>FilterOrderType bits: 2 delivery, 4 pickup; FilterOrderState bits: 2 waiting, 4 assigned,
		/// 8 in delivery, 16 canceled, 32 paid, 64 all.</summary>
		static bool OrderMatches(JsonObject t, JsonNode c)
		{
			int type = I(c, "OrderType"), state = I(c, "OrderState");
			var typeBit = I(t, "OrderType") == 2 ? 2 : 4;
			var stateBit = new Dictionary<int, int> { [5] = 2, [6] = 4, [7] = 8, [2] = 16, [0] = 32 }.GetValueOrDefault(I(t, "State"));
			return (type == 0 || (type & typeBit) != 0)
				&& (state == 0 || (state & 64) != 0 || (state & stateBit) != 0)
				&& (S(c, "CustomerGuid") == "" || Is(t, "CustomerGUID", S(c, "CustomerGuid")))
				&& (I(c, "OrderNumber") == 0 || I(OrderInfo(t), "Number") == I(c, "OrderNumber"))
				&& (S(c, "EDD") == "" || S(OrderInfo(t), "EDD").StartsWith(S(c, "EDD").Substring(0, 10)));
		}

		static JsonObject AddEvent(string order, string shift, string driver, string user, int kind)
		{
			var e = new JsonObject
			{
				["GUID"] = Guid.NewGuid().ToString(), ["Number"] = Where("OrderEvent", "OrderGUID", order).Select(o => I(o, "Number")).DefaultIfEmpty(0).Max() + 1,
				["OrderGUID"] = order, ["ShiftGUID"] = shift, ["DriverGUID"] = driver, ["UserGUID"] = user, ["Date"] = Now(), ["Event"] = kind
			};
			All("OrderEvent").Add(e);
			return e;
		}

		/// <summary>Serial numbers sold on paid sales and not returned since.</summary>
		static int SoldCount(string material, string sn) => All("TicketModel").Where(t => S(t, "State") == "0").Sum(t =>
			Rows(t, "TicketItems").Where(i => (material == "" || Is(i, "MatGUID", material)) && Rows(i, "SerialNumbers").Any(n => Is(n, "SN", sn)))
				.Count() * (I(t, "Type") == 2 ? -1 : I(t, "Type") == 0 || I(t, "Type") > 3 ? 1 : 0));

		static void MapTickets()
		{
			On("Tickets/IsServerCurrentDateValid", r =>
			{
				var shift = Shift(r.Q("currentShiftGuid"));
				return shift != null && DateTime.TryParse(S(shift, "OpenDate"), out var open) && DateTime.Now >= open.AddMinutes(-1);
			});
			On("Tickets/GetNextNewTicketNumber", r => Tickets(r.Q("shiftGuid")).Where(t => I(t, "Type") == EnumValue(r.Q("ticketType"), ticketTypes)).Select(t => I(t, "Number")).DefaultIfEmpty(0).Max() + 1);
			On("Tickets/CreateNewOrderNumber", r => OrderNumbers(S(Shift(r.H("ShiftGuid")), "StationGUID")).DefaultIfEmpty(0).Max() + 1);
			On("Tickets/Save", r => SaveTicket(r.Body.AsObject()));
			On("Tickets/SaveTickets", r => Body(r).Select(t =>
			{
				var status = SaveTicket(t);
				return new { TicketGuid = S(t, "Guid"), TicketCode = S(t, "Code"), ExceptionMessage = status == 2 ? null : "Ticket not saved: status " + status, SaveState = status == 2 ? 1 : 0 };
			}).ToList());
			On("Tickets/GetTicket", r => Ticket(r.Q("ticketGuid")));
			On("Tickets/GetOrder", r => Ticket(r.Q("ticketGuid")));
			On("Tickets/GetShiftTickets", r => Tickets(r.Q("shiftGuid")).Where(t => I(t, "State") == EnumValue(r.Q("ticketState"), ticketStates, -1) && S(t, "State") != ""));
			On("Tickets/GetOpenedTicketsCount", r => Tickets(r.Q("shiftGuid")).Count(t => S(t, "State") == "1" || (S(t, "State") == "-1" && r.Q("includeNewState").Equals("True", StringComparison.OrdinalIgnoreCase))));
			On("Tickets/CancelAllOpenedTicket", r =>
			{
				foreach (var t in Tickets(r.B("ShiftGuid")).Where(t => S(t, "State") == "1"))
					Set(t, "State", 2);
				return true;
			});
			On("Tickets/SetTicketAttributeValue", r =>
			{
				var t = Ticket(r.Q("ticketGuid"));
				if (t == null) return false;
				if (r.Q("fieldName").Equals("PRINT", StringComparison.OrdinalIgnoreCase))
					Set(t, "bIsPrinted", r.Q("fieldValue").Equals("True", StringComparison.OrdinalIgnoreCase));
				else
					Set(t, "State", int.Parse(r.Q("fieldValue")));
				return true;
			});
			On("Tickets/SetTicketState", r =>
			{
				var t = Ticket(r.Q("ticketGuid"));
				if (t == null) return false;
				Set(t, "State", int.Parse(r.Q("state")));
				Set(t, "DeviceID", r.Q("deviceID"));
				return true;
			});
			On("Tickets/GetSaleForExchangeTickets", r =>
			{
				DateTime.TryParse(S(r.Body, "StartDate"), out var from);
				var to = DateTime.TryParse(S(r.Body, "EndDate"), out var end) ? end : DateTime.MaxValue;
				return All("TicketModel").Where(t => I(t, "Type") == 0 && S(t, "State") == "0" && StationOf(t) == r.B("StationGuid")
						&& (r.B("TicketCode") == "" || S(t, "Code").Contains(r.B("TicketCode")))
						&& (r.B("Customer") == "" || Is(t, "CustomerGUID", r.B("Customer")) || S(t, "CustomerName").Contains(r.B("Customer")))
						&& DateTime.TryParse(S(t, "OpenDate"), out var d) && d >= from && d <= to)
					.GroupBy(t => DateTime.Parse(S(t, "OpenDate")).ToString("yyyy-MM"))
					.Select(g => new { Period = new { Year = int.Parse(g.Key[..4]), Month = int.Parse(g.Key[5..]) }, DetailsList = g.ToList() }).ToList();
			});
			On("Tickets/GetOrginalSaleForOpenedReturnTicket", r => Ticket(S(Ticket(r.Q("ticketGuid")), "RelatedFrom")));
			On("Tickets/UpdateReturnedQtyForOriginalSaleTicket", r =>
			{
				foreach (var info in Body(r))
					foreach (var item in All("TicketModel").SelectMany(t => Rows(t, "TicketItems")).Where(i => Is(i, "Guid", S(info, "TicketItemGUID"))))
						Set(item, "ReturnedQty", D(info, "ReturnedQty"));
				return true;
			});
			On("Tickets/CheckReturnedSerialNumber", r => SoldCount(r.Q("MaterialGuid"), r.Q("sn")) > 0);
			On("Tickets/GetOrders", r => Orders(r.B("StationGuid")).Where(t => OrderMatches(t, r.Body)));
			On("Tickets/GetDeliveryTripsCounts", r =>
			{
				var state = int.TryParse(r.Q("ticketState"), out var s) ? s : 7;
				return Orders(r.Q("stationGuid")).Where(t => I(t, "State") == state && S(OrderInfo(t), "TripGUID") != "")
					.GroupBy(t => S(OrderInfo(t), "TripGUID")).Select(g =>
					{
						var info = OrderInfo(g.First());
						return new { DriverGuid = S(info, "DriverGUID"), DriverName = Name(Find("Driver", "GUID", S(info, "DriverGUID"))), TripGuid = g.Key, TripNumber = I(info, "TripNumber"), OrdersCount = g.Count() };
					}).ToList();
			});
			On("Tickets/GetTripClosingOutOrders", r => Orders("").Where(t => Is(OrderInfo(t), "TripGUID", r.Q("tripGuid"))));

			// Drivers with the orders they hold now: OrderState 7 when one is in delivery, 6 when assigned;
			// a driver not marked transient is a regular one.
			On("Driver/GetDrivers", r => ForStation("Driver", r.Q("posGuid")).Select(d =>
			{
				var held = Orders("").Where(t => Is(OrderInfo(t), "DriverGUID", S(d, "GUID"))).ToList();
				var now = held.Where(t => I(t, "State") == 6 || I(t, "State") == 7).ToList();
				var c = d.DeepClone().AsObject();
				Set(c, "OrderState", now.Any(t => I(t, "State") == 7) ? 7 : now.Any() ? 6 : 0);
				Set(c, "OrderCount", now.Count);
				Set(c, "LastTripNumber", held.Select(t => I(OrderInfo(t), "TripNumber")).DefaultIfEmpty(0).Max());
				Set(c, "IsTransient", B(d, "IsTransient"));
				return c;
			}));

			// Order events and state changes (ChangeStateType 1 waiting to assigned, 2 back to waiting, 3 start delivery).
			On("OrderEvent/SaveOrderEvent", r => Put("OrderEvent", "GUID", r.Body) != null);
			On("OrderEvent/SaveOrderEvents", r => Body(r).Select(e => Put("OrderEvent", "GUID", e)).ToList().Count >= 0);
			On("OrderEvent/GetOrderEvent", r => Where("OrderEvent", "OrderGUID", r.Q("orderGuid")).FirstOrDefault(e => I(e, "Event") == EnumValue(r.Q("eventType"), orderEvents)));
			On("OrderEvent/GetOrderEvents", r => Where("OrderEvent", "OrderGUID", r.Q("OrderGuid")).OrderBy(e => I(e, "Number")).Select(e =>
			{
				var c = e.DeepClone().AsObject();
				Set(c, "DriverName", Name(Find("Driver", "GUID", S(e, "DriverGUID"))));
				Set(c, "EmployeeName", Name(Find("PosEmployee", "Guid", S(e, "UserGUID"))));
				Set(c, "ShiftCode", S(Shift(S(e, "ShiftGUID")), "Code"));
				Set(c, "EventTime", S(e, "Date"));
				Set(c, "Rank", I(e, "Number"));
				return c;
			}));
			On("OrderEvent/GetNextOrderEventNumber", r => Where("OrderEvent", "OrderGUID", r.Q("OrderGuid")).Select(e => I(e, "Number")).DefaultIfEmpty(0).Max() + 1);
			On("OrderEvent/ChangeState", r =>
			{
				string driver = r.B("DriverGuid"), shift = r.B("ShiftGuid"), user = r.B("UserGuid");
				var kind = I(r.Body, "ChangeStateType");
				var station = S(Shift(shift), "StationGUID");
				var moved = kind == 3
					? Orders(station).Where(t => I(t, "State") == 6 && Is(OrderInfo(t), "DriverGUID", driver)).ToList()
					: new[] { Ticket(r.B("TicketGuid")) }.Where(t => t != null && I(t, "State") == (kind == 1 ? 5 : 6)).ToList();
				var d = Find("Driver", "GUID", driver);
				if (moved.Count == 0)
					return new { Result = kind == 3 ? 5 : 3, Event = 0, StationName = Name(Station(station)), StationLatinName = S(Station(station), "LatinName"), TicketState = 0, DriverGuid = driver, DriverName = Name(d), DriverLatinName = S(d, "LatinName") };
				if (kind == 3 && Orders(station).Any(t => I(t, "State") == 7 && Is(OrderInfo(t), "DriverGUID", driver)))
					return new { Result = 4, Event = 0, StationName = Name(Station(station)), StationLatinName = S(Station(station), "LatinName"), TicketState = 6, DriverGuid = driver, DriverName = Name(d), DriverLatinName = S(d, "LatinName") };
				int state = kind == 1 ? 6 : kind == 2 ? 5 : 7, evt = kind == 1 ? 6 : kind == 2 ? 7 : 8;
				var trip = Guid.NewGuid().ToString();
				var tripNumber = Orders(station).Where(t => Is(OrderInfo(t), "DriverGUID", driver)).Select(t => I(OrderInfo(t), "TripNumber")).DefaultIfEmpty(0).Max() + 1;
				foreach (var t in moved)
				{
					var info = OrderInfo(t);
					Set(t, "State", state);
					Set(info, "DriverGUID", kind == 2 ? Guid.Empty.ToString() : driver);
					if (kind == 3)
					{
						Set(info, "TripGUID", trip);
						Set(info, "TripNumber", tripNumber);
						Set(info, "StartDeliveryDate", Now());
					}
					AddEvent(S(info, "GUID"), shift, driver, user, evt);
					// A driver who takes the orders' value before leaving (the app then sends the notes)
					// pays in each cash order's value now, to the station's shift control account.
					if (kind == 3 && r.B("ExternalOperationNote1") != "" && I(info, "PayType") == 1)
						All("ExternalOperationModel").Add(new JsonObject
						{
							["GUID"] = Guid.NewGuid().ToString(), ["Number"] = Operations(shift).Select(e => I(e, "Number")).DefaultIfEmpty(0).Max() + 1, ["ShiftGUID"] = shift,
							["Amount"] = D(t, "Net"), ["Date"] = Now(), ["State"] = 0, ["IsPayment"] = false, ["Type"] = 9, ["CurrencyGUID"] = DefaultCurrency(station), ["CurrencyValue"] = 1,
							["DebitAccountGUID"] = S(Station(station), "ShiftControlGUID"), ["CreditAccountGUID"] = S(d, "ReceiveAccGUID"), ["RelatedToGUID"] = S(info, "GUID"), ["RelatedToType"] = 2,
							["Note"] = $"{r.B("ExternalOperationNote1")} {I(info, "Number")} {r.B("ExternalOperationNote2")}{S(Find("Customer", "GUID", S(t, "CustomerGUID")), "CustomerName")}"
						});
				}
				return new { Result = 1, Event = evt, StationName = Name(Station(station)), StationLatinName = S(Station(station), "LatinName"), TicketState = state, DriverGuid = driver, DriverName = Name(d), DriverLatinName = S(d, "LatinName") };
			});

			// External operations: the server numbers them per shift and dates them.
			On("ExternalOperation/Save", r =>
			{
				var stored = Find("ExternalOperationModel", "GUID", r.B("GUID"));
				var o = Put("ExternalOperationModel", "GUID", r.Body);
				Set(o, "Number", stored != null ? I(stored, "Number") : Operations(S(o, "ShiftGUID")).Select(e => I(e, "Number")).DefaultIfEmpty(0).Max() + 1);
				Set(o, "Date", stored != null ? Get(stored, "Date")?.DeepClone() : Now());
				return o;
			});
			On("ExternalOperation/GetExternalOperations", r => Operations(r.Q("shiftGuid")).Where(e => I(e, "State") == 0));
			On("ExternalOperation/GetAllExternalOperations", r => Operations(r.Q("shiftGuid")));
			On("ExternalOperation/SaveExternalOperations", r =>
			{
				foreach (var e in Body(r))
					Put("ExternalOperationModel", "GUID", e);
				return "";
			});
			// The order's down payment as an external operation: 0 no change, 1 inserted, 2 deleted, 3 updated.
			On("ExternalOperation/UpdateDownPaymentExternalOperation", r =>
			{
				var ticket = Ticket(r.Q("ticketGuid"));
				var amount = D(OrderInfo(ticket), "DownPayment");
				var current = Where("ExternalOperationModel", "RelatedToGUID", r.Q("ticketGuid")).FirstOrDefault(e => I(e, "Type") == 7 && I(e, "State") == 0);
				if (current == null && amount == 0 || current != null && D(current, "Amount") == amount)
					return 0;
				if (current != null)
				{
					Set(current, amount == 0 ? "State" : "Amount", amount == 0 ? 1 : amount);
					return amount == 0 ? 2 : 3;
				}
				var shift = S(ticket, "ShiftGUID");
				var options = Find("OrdersOptions", "StationGUID", StationOf(ticket));
				All("ExternalOperationModel").Add(new JsonObject
				{
					["GUID"] = Guid.NewGuid().ToString(), ["Number"] = Operations(shift).Select(e => I(e, "Number")).DefaultIfEmpty(0).Max() + 1, ["ShiftGUID"] = shift,
					["Amount"] = amount, ["Date"] = Now(), ["Note"] = r.Q("note"), ["State"] = 0, ["IsPayment"] = false, ["Type"] = 7, ["GenerateState"] = 3,
					["CurrencyGUID"] = DefaultCurrency(StationOf(ticket)), ["CurrencyValue"] = 1, ["CustomerGUID"] = S(ticket, "CustomerGUID"),
					["CreditAccountGUID"] = S(options, "DownPaymentAccountGUID"), ["RelatedToGUID"] = r.Q("ticketGuid"), ["RelatedToType"] = 1
				});
				return 1;
			});

			On("OperationPermission/SetOperationPermissions", r => Body(r).Select(p => Put("OperationPermission", "GUID", p)).ToList().Count >= 0);

			// Return coupons: issued inside tickets (or sent in a batch), spent by a ticket's coupon payments.
			On("ReturnCoupon/SaveReturnCoupons", r => Body(r).Select(c => Put("POSSDReturnCoupon", "GUID", c)).ToList().Count >= 0);
			On("ReturnCoupon/GetDuplicatedCoupon", r => Where("POSSDReturnCoupon", "Code", r.Q("couponCode")).Where(c => I(c, "Type") == EnumValue(r.Q("couponType"), new[] { "Coupon", "Card" })));
			On("ReturnCoupon/GetCoupon", r =>
			{
				var found = Where("POSSDReturnCoupon", "Code", r.Q("couponCode")).Where(c => I(c, "Type") == EnumValue(r.Q("couponType"), new[] { "Coupon", "Card" })).ToList();
				var coupon = found.FirstOrDefault();
				var status = coupon == null ? 0 : found.Count > 1 ? 7
					: All("TicketModel").Any(t => S(t, "State") == "0" && Rows(t, "ReturnCouponPaymentMethods").Any(p => B(p, "IsReceipt") && Is(p, "ReturnCouponGUID", S(coupon, "GUID")))) ? 3
					: DateTime.TryParse(S(coupon, "TransactionDate"), out var issued) && S(coupon, "ExpiryDays") != "" && issued.AddDays(I(coupon, "ExpiryDays")) < DateTime.Now ? 1 : 2;
				return new { Coupon = coupon, Status = status };
			});

			// Serial numbers
			On("Materials/SNCheckAvailable", r =>
			{
				var type = EnumValue(r.Q("ticketType"), ticketTypes);
				var sold = SoldCount(r.Q("matGuid"), r.Q("sn")) > 0;
				return type == 2 ? (sold ? 1 : 0) : type == 1 || type == 3 ? 1 : (sold ? 0 : 1);
			});
			On("Materials/GetUsedSerialNumbersInShift", r => Tickets(r.Q("shiftGuid")).SelectMany(t => Rows(t, "TicketItems").SelectMany(i =>
				Rows(i, "SerialNumbers").Select(n => new { SN = S(n, "SN"), TicketType = I(t, "Type"), MatGuid = S(i, "MatGUID") }))).ToList());

			// Reports, from the paid sales the store holds.
			On("Reports/GetLastMonthBestProfitMaterials", r => Sales(r.Q("stationGuid"), DateTime.Now.AddMonths(-1), DateTime.Now).GroupBy(i => S(i, "MatGUID")).Select(g =>
			{
				var m = Find("Material", "GUID", g.Key);
				double qty = g.Sum(i => D(i, "Qty")), value = g.Sum(i => D(i, "Value")), cost = qty * D(m, "AvgPrice");
				return new { Guid = g.Key, Name = S(m, "Name"), LatinName = S(m, "LatinName"), Qty = qty, Price = qty == 0 ? 0 : value / qty, CostPrice = D(m, "AvgPrice"), Profit = value - cost, ProfitPercentage = value == 0 ? 0 : (value - cost) * 100 / value };
			}).OrderByDescending(x => x.Profit).ToList());
			On("Reports/GetRepTopProductSale", r => Sales(r.Q("POSStationGuid"), Date(r.Q("startDate")), Date(r.Q("endDate"))).GroupBy(i => S(i, "MatGUID")).Select(g =>
			{
				var m = Find("Material", "GUID", g.Key);
				return new { ItemGuid = g.Key, MatName = S(m, "Name"), MatLatinName = S(m, "LatinName"), MatCode = S(m, "Code"), TopSale = g.Sum(i => D(i, r.Q("saleBy").Equals("QTY", StringComparison.OrdinalIgnoreCase) ? "Qty" : "Value")) };
			}).OrderByDescending(x => x.TopSale).ToList());
			On("Reports/RepPOSSalesAnalysis", r =>
			{
				var station = r.Q("POSStationGuid");
				var shift = r.Q("currentShiftGuid");
				var previous = ForStation("Shift", station).Where(s => I(s, "Number") < I(Shift(shift), "Number")).OrderBy(s => I(s, "Number")).LastOrDefault();
				var month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
				var shiftItems = Sales(station, DateTime.MinValue, DateTime.MaxValue, shift).ToList();
				var previousItems = Sales(station, DateTime.MinValue, DateTime.MaxValue, S(previous, "GUID") == "" ? "none" : S(previous, "GUID")).ToList();
				var monthItems = Sales(station, month, DateTime.MaxValue).ToList();
				var lastMonthItems = Sales(station, month.AddMonths(-1), month).ToList();
				double Pct(double now, double before) => before == 0 ? 0 : (now - before) * 100 / before;
				return new[] { new
				{
					CurrentShiftSalesQty = shiftItems.Sum(i => D(i, "Qty")), CurrentShiftSalesValue = shiftItems.Sum(i => D(i, "Value")),
					CurrentMonthSalesQty = monthItems.Sum(i => D(i, "Qty")), CurrentMonthSalesValue = monthItems.Sum(i => D(i, "Value")),
					PreviousMonthSalesQty = lastMonthItems.Sum(i => D(i, "Qty")), PreviousMonthSalesValue = lastMonthItems.Sum(i => D(i, "Value")),
					PreviousShiftSalesQty = previousItems.Sum(i => D(i, "Qty")), PreviousShiftSalesValue = previousItems.Sum(i => D(i, "Value")),
					CurrentShiftSalesQtyVariancePercent = Pct(shiftItems.Sum(i => D(i, "Qty")), previousItems.Sum(i => D(i, "Qty"))),
					CurrentShiftSalesValueVariancePercent = Pct(shiftItems.Sum(i => D(i, "Value")), previousItems.Sum(i => D(i, "Value"))),
					CurrentMonthSalesQtyVariancePercent = Pct(monthItems.Sum(i => D(i, "Qty")), lastMonthItems.Sum(i => D(i, "Qty"))),
					CurrentMonthSalesValueVariancePercent = Pct(monthItems.Sum(i => D(i, "Value")), lastMonthItems.Sum(i => D(i, "Value"))),
					HasOpenShift = OpenShifts(station).Any() ? 1 : 0
				} };
			});
			On("Reports/GetDriverOrdersReport", r =>
			{
				var day = Date(r.Q("date")).Date;
				var orders = Orders("").Where(t => Is(OrderInfo(t), "DriverGUID", r.Q("driverGUID")) && DateTime.TryParse(S(OrderInfo(t), "StartDeliveryDate"), out var d) && d.Date == day).ToList();
				var rows = orders.Select(t => new
				{
					TripGuid = S(OrderInfo(t), "TripGUID"), TripNumber = I(OrderInfo(t), "TripNumber"), OrderGuid = S(OrderInfo(t), "GUID"), OrderNumber = I(OrderInfo(t), "Number"),
					TicketGuid = S(t, "Guid"), CustomerGuid = S(t, "CustomerGUID"), CustomerName = S(Find("Customer", "GUID", S(t, "CustomerGUID")), "CustomerName"), AddressGuid = S(OrderInfo(t), "CustomerAddressGUID"),
					DriverName = Name(Find("Driver", "GUID", r.Q("driverGUID"))), OrderValue = D(t, "Net") - D(OrderInfo(t), "DeliveryFee"), TotalOrderValue = D(t, "Net"), OrderDeliveryFeeValue = D(OrderInfo(t), "DeliveryFee")
				}).ToList();
				return new
				{
					Orders = rows,
					Totals = new { NumberOfTrips = rows.Select(o => o.TripGuid).Distinct().Count(), NumberOfOrders = rows.Count, TotalDeliveryFees = rows.Sum(o => o.OrderDeliveryFeeValue), TotalOrdersValue = rows.Sum(o => o.TotalOrderValue), DificitAmount = 0.0 }
				};
			});

			// Inventory: the seed's stock of the station's stores, less what paid tickets took out.
			On("MaterialsInventory/GetStores", r => ForStation("MaterialsInventoryStoreModel", r.Q("stationGUID")));
			On("MaterialsInventory/GetNumberStationStores", r => ForStation("MaterialsInventoryStoreModel", r.Q("stationGUID")).Count());
			On("MaterialsInventory/GetInventory", r =>
			{
				var stores = ForStation("MaterialsInventoryStoreModel", r.Q("stationGUID")).Select(s => S(s, "Guid")).ToHashSet();
				var items = All("TicketModel").Where(t => StationOf(t) == r.Q("stationGUID")).ToList();
				double Out(string mat, int state) => items.Where(t => I(t, "State") == state).SelectMany(t => Rows(t, "TicketItems")).Where(i => Is(i, "MatGUID", mat)).Sum(i => D(i, "Qty"));
				return All("MaterialsInventoryModel").Where(m => stores.Contains(S(m, "StoreGUID"))).Select(m =>
				{
					var c = m.DeepClone().AsObject();
					Set(c, "DefQty", D(m, "DefQty") - Out(S(m, "MatGUID"), 0));
					Set(c, "InWaitingQtyDef", Out(S(m, "MatGUID"), 5));
					Set(c, "InDeliveryQtyDef", Out(S(m, "MatGUID"), 7));
					return c;
				});
			});
		}

		static DateTime Date(string text) => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.Now;

		/// <summary>Items of a station's paid sales tickets opened in [from, to), or of one shift.</summary>
		static IEnumerable<JsonObject> Sales(string station, DateTime from, DateTime to, string shift = "") =>
			All("TicketModel").Where(t => I(t, "Type") == 0 && S(t, "State") == "0" && StationOf(t) == station && (shift == "" || Is(t, "ShiftGUID", shift))
				&& DateTime.TryParse(S(t, "OpenDate"), out var d) && d >= from && d < to).SelectMany(t => Rows(t, "TicketItems"));
	}
}
