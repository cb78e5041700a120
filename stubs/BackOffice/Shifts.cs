// Stand-in for the app's back-office server: shifts. Opening and closing (posted, in real life, to
// paths the subscription service names; here api/POSShifts/OpenShift and api/POSShifts/CloseShift),
// the shift checks done at login, and the cash and digest of a shift, summed from the tickets and
// external operations the store holds.
using System.Text.Json.Nodes;
using static BackOffice.Store;

namespace BackOffice
{
	public static partial class Routes
	{
		static JsonObject Shift(string guid) => Find("Shift", "GUID", guid);
		static IEnumerable<JsonObject> OpenShifts(string station) => ForStation("Shift", station).Where(s => S(s, "CloseDate") == "");
		static IEnumerable<JsonObject> Tickets(string shift) => Where("TicketModel", "ShiftGUID", shift);
		static IEnumerable<JsonObject> Operations(string shift) => Where("ExternalOperationModel", "ShiftGUID", shift);
		static string DefaultCurrency(string station) => S(ForStation("CurrencyItem", station).FirstOrDefault(c => B(c, "IsDefault")), "CurGUID");
		static string Now() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

		/// <summary>OpenShiftStatus for an employee on a station and device: 0 NoShift, 1 same user and device,
		/// 2 same user on another device or station, 3 another user on this station, 6 user not working here.</summary>
		static int ShiftStatus(string station, string employee, string device)
		{
			if (Station(station) == null || !ForStation("PosEmployee", station).Any(e => Is(e, "Guid", employee)))
				return 6;
			var open = OpenShifts(station).FirstOrDefault();
			if (open == null)
				return All("Shift").Any(s => S(s, "CloseDate") == "" && Is(s, "EmployeeGUID", employee)) ? 2 : 0;
			return !Is(open, "EmployeeGUID", employee) ? 3 : Is(open, "DeviceID", device) ? 1 : 2;
		}

		/// <summary>The cash a new shift starts with: what the station's last closed shift left as float.</summary>
		static double OpeningCash(string station, string currency)
		{
			var last = ForStation("Shift", station).Where(s => S(s, "CloseDate") != "").OrderBy(s => I(s, "Number")).LastOrDefault();
			return Rows(last, "CurrencyItems").Where(c => Is(c, "CurrencyGUID", currency)).Sum(c => D(c, "FloatCash"));
		}

		static double Rate(JsonObject row, string field) => D(row, field) == 0 ? 1 : D(row, field);

		/// <summary>
		/// Cash of a currency in the shift's box: cash paid on paid tickets (PayType 1 or 3), in on
		/// sales, out on returns and purchases, plus receipts less payments of the external
		/// operations not generated at close. With equivalent, amounts are taken at their rates.
		/// </summary>
		static double Cash(string shift, string currency, bool equivalent = false)
		{
			var station = S(Shift(shift), "StationGUID");
			if (currency == "") currency = DefaultCurrency(station);
			double sum = 0;
			foreach (var t in Tickets(shift).Where(t => S(t, "State") == "0"))
			{
				var sign = I(t, "Type") == 1 || I(t, "Type") == 2 ? -1 : 1;
				sum += sign * Rows(t, "CurrencyPaymentMethods").Where(p => Is(p, "CurrencyGUID", currency) && (I(p, "PayType") == 1 || I(p, "PayType") == 3))
					.Sum(p => D(p, "Value") * (equivalent ? Rate(p, "CurrencyVal") : 1));
				if (currency == DefaultCurrency(station) && I(t, "Type") == 2 && (I(t, "RelationType") == 1 || I(t, "RelationType") == 2))
					sum -= D(t, "Net");
			}
			foreach (var e in Operations(shift).Where(e => I(e, "State") == 0 && I(e, "GenerateState") != 1 && Is(e, "CurrencyGUID", currency)))
				sum += (B(e, "IsPayment") ? -1 : 1) * D(e, "Amount") * (equivalent ? Rate(e, "CurrencyValue") : 1);
			return sum;
		}

		record Line(int Type, bool IsPayment, int ExternalType, string Currency, string Transaction, double Rate, double Amount, JsonObject Source);

		/// <summary>
		/// The shift's money movements as digest lines (ShiftDigestTransactionType): 1 sales, 2 returned
		/// sales, 8 bank cards, 16 opening cash, 17/18 external payments/receipts, 19/21 central cash out/in.
		/// </summary>
		static IEnumerable<Line> Lines(string shift)
		{
			var currency = DefaultCurrency(S(Shift(shift), "StationGUID"));
			foreach (var t in Tickets(shift).Where(t => S(t, "State") == "0" && (I(t, "Type") == 0 || I(t, "Type") == 2)))
			{
				var type = I(t, "Type") == 0 ? 1 : 2;
				var sign = type == 1 ? 1 : -1;
				var guid = S(t, "Guid");
				if (type == 2 && (I(t, "RelationType") == 1 || I(t, "RelationType") == 2))
				{
					yield return new Line(2, false, 0, currency, guid, 1, -D(t, "Net"), t);
					continue;
				}
				foreach (var p in Rows(t, "CurrencyPaymentMethods"))
					yield return new Line(type, false, 0, S(p, "CurrencyGUID"), guid, Rate(p, "CurrencyVal"), sign * D(p, "Value"), t);
				foreach (var p in Rows(t, "BankCardPaymentMethods"))
				{
					yield return new Line(type, false, 0, currency, guid, 1, sign * D(p, "Value"), t);
					if (type == 1)
						yield return new Line(8, false, 0, currency, S(p, "BankCardGUID"), 1, -D(p, "Value"), t);
				}
			}
			foreach (var e in Operations(shift).Where(e => I(e, "State") == 0))
			{
				var kind = I(e, "Type");
				var pay = B(e, "IsPayment");
				var type = I(e, "GenerateState") == 0 ? 16 : kind == 3 ? (pay ? 19 : 21) : kind != 0 && kind != 6 && I(e, "GenerateState") != 1 ? (pay ? 17 : 18) : 0;
				if (type != 0)
					yield return new Line(type, pay, kind, S(e, "CurrencyGUID"), S(e, "GUID"), Rate(e, "CurrencyValue"), (pay ? -1 : 1) * D(e, "Amount"), e);
			}
		}

		static void MapShifts()
		{
			On("POSShifts/GetOpenShift", r => OpenShifts(r.Q("stationGUID")).FirstOrDefault());
			On("POSShifts/GetCurrentShift", r =>
			{
				var mine = ForStation("Shift", r.Q("posGuid")).Where(s => Is(s, "EmployeeGUID", r.Q("employeeId"))).OrderBy(s => I(s, "Number")).ToList();
				return mine.FirstOrDefault(s => S(s, "CloseDate") == "") ?? mine.LastOrDefault();
			});
			On("POSShifts/GetShiftInfo", r =>
			{
				var shift = r.Q("shiftGuid");
				var tickets = Tickets(shift).ToList();
				int Max(int type) => tickets.Where(t => I(t, "Type") == type).Select(t => I(t, "Number")).DefaultIfEmpty(0).Max();
				return new
				{
					ShiftGuid = shift,
					MaxSalesTicketNumber = Max(0),
					MaxPurchasesTicketNumber = Max(1),
					MaxReturnedSalesTicketNumber = Max(2),
					MaxReturnedPurchasesTicketNumber = Max(3),
					MaxExternalOperationNumber = Operations(shift).Select(e => I(e, "Number")).DefaultIfEmpty(0).Max(),
					MaxOrderNumber = OrderNumbers(S(Shift(shift), "StationGUID")).DefaultIfEmpty(0).Max(),
					CurrentShiftCash = Cash(shift, "")
				};
			});
			On("POSShifts/CheckUserOpenedShift", r => ShiftStatus(r.B("PosGuid"), r.B("EmployeeId"), r.B("DeviceId")));
			On("POSShifts/IsThereOpenedShiftForEmployeeOnAnotherPosAsync", r =>
				All("Shift").Any(s => S(s, "CloseDate") == "" && Is(s, "EmployeeGUID", r.Q("employeeGuid")) && !InStation(s, r.Q("stationGuid"))));
			On("POSShifts/IsThereOpenedShiftForPos", r => OpenShifts(r.Q("posGuid")).Any(s => !Is(s, "EmployeeGUID", r.Q("EmployeeId"))));
			On("POSShifts/GetShiftOpeningCash", r => ForStation("CurrencyItem", r.Q("posGuid")).Select(c => new
			{
				CurrenceyGUID = S(c, "CurGUID"),
				CurrenceyName = S(c, "Name"),
				OpeningCash = OpeningCash(r.Q("posGuid"), S(c, "CurGUID"))
			}));

			// Opening: a new open shift, its opening cash per currency, and that cash entered as an
			// external operation generated at open (GenerateState 0), so the shift's cash counts it.
			On("POSShifts/OpenShift", r =>
			{
				string station = r.B("PosGuid"), employee = r.B("EmployeeId");
				var status = ShiftStatus(station, employee, r.B("DeviceId"));
				if (status != 0)
					return status;
				if (!Is(Station(station), "SaleBillTypeGUID", r.B("SaleBillType")))
					return 7;
				var guid = Guid.NewGuid().ToString();
				var number = ForStation("Shift", station).Select(s => I(s, "Number")).DefaultIfEmpty(0).Max() + 1;
				var items = new JsonArray();
				foreach (var c in ForStation("CurrencyItem", station))
				{
					var cash = OpeningCash(station, S(c, "CurGUID"));
					items.Add(new JsonObject { ["GUID"] = Guid.NewGuid().ToString(), ["ShiftGUID"] = guid, ["CurrencyGUID"] = S(c, "CurGUID"), ["OpeningCash"] = cash, ["OpeningCashCurVal"] = Rate(c, "CurrencyVal") });
					if (cash != 0)
						All("ExternalOperationModel").Add(new JsonObject
						{
							["GUID"] = Guid.NewGuid().ToString(), ["Number"] = Operations(guid).Count() + 1, ["ShiftGUID"] = guid, ["Amount"] = cash, ["Date"] = Now(),
							["Note"] = r.B("ExternalOperationNote"), ["State"] = 0, ["IsPayment"] = false, ["Type"] = 0, ["GenerateState"] = 0,
							["CurrencyGUID"] = S(c, "CurGUID"), ["CurrencyValue"] = Rate(c, "CurrencyVal"), ["DeviceID"] = r.B("DeviceId"),
							["DebitAccountGUID"] = S(Station(station), "ContinuesCashGUID")
						});
				}
				All("Shift").Add(new JsonObject
				{
					["GUID"] = guid, ["StationGUID"] = station, ["EmployeeGUID"] = employee, ["DeviceID"] = r.B("DeviceId"), ["Number"] = number, ["Code"] = number.ToString(),
					["OpenDate"] = Now(), ["OpenDateUTC"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["CloseDate"] = null, ["OpenShiftNote"] = r.B("OpenShiftNote"),
					["SaleBillType"] = r.B("SaleBillType"), ["CurrencyItems"] = items
				});
				return 4;
			});

			// Closing: the counted cash is compared with the expected cash; a difference is refused
			// (3) unless the close is forced. The float left becomes the next shift's opening cash.
			On("POSShifts/CloseShift", r =>
			{
				var shift = Shift(r.B("GUID"));
				if (shift == null || S(shift, "CloseDate") != "")
					return new { Result = -1, CloseDate = DateTime.MinValue, CloseDifferenceAmount = 0.0 };
				var counted = Rows(r.Body, "CurrencyItems").ToList();
				var difference = counted.Sum(c => (D(c, "CountedCash") - Cash(S(shift, "GUID"), S(c, "CurrencyGUID"))) * Rate(c, "FloatCashCurVal"));
				if (Math.Abs(difference) > 0.0001 && !B(r.Body, "IsForcedClose"))
					return new { Result = 3, CloseDate = DateTime.MinValue, CloseDifferenceAmount = difference };
				var items = new JsonArray();
				foreach (var c in counted)
				{
					var item = c.DeepClone().AsObject();
					Set(item, "OpeningCash", D(Rows(shift, "CurrencyItems").FirstOrDefault(o => Is(o, "CurrencyGUID", S(c, "CurrencyGUID"))), "OpeningCash"));
					items.Add(item);
				}
				var closeDate = DateTime.Now;
				Set(shift, "CurrencyItems", items);
				Set(shift, "CloseDate", closeDate.ToString("yyyy-MM-ddTHH:mm:ss"));
				Set(shift, "CloseDateUTC", closeDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
				Set(shift, "CloseShiftNote", r.B("CloseShiftNote"));
				Set(shift, "IsForcedClose", B(r.Body, "IsForcedClose"));
				Set(shift, "CloseDifferenceAmount", difference);
				return new { Result = 1, CloseDate = closeDate, CloseDifferenceAmount = difference };
			});
			On("POSShifts/CanUncloseShift", r =>
			{
				var shift = Shift(r.Q("shiftGuid"));
				var station = S(shift, "StationGUID");
				if (ForStation("Shift", station).Any(s => I(s, "Number") > I(shift, "Number")))
					return 2;
				return Is(Station(station), "SaleBillTypeGUID", S(shift, "SaleBillType")) ? 0 : 1;
			});
			On("POSShifts/UnCloseShift", r =>
			{
				var shift = Shift(r.Q("shiftGuid"));
				if (shift == null || S(shift, "CloseDate") == "" || OpenShifts(S(shift, "StationGUID")).Any())
					return false;
				Set(shift, "CloseDate", null);
				Set(shift, "CloseDateUTC", null);
				return true;
			});
			On("POSShifts/GetShiftsCash", r => Cash(r.Q("shiftGuid"), r.Q("currency")));
			On("POSShifts/GetCurrenciesExchangRate", r =>
			{
				var shiftGuid = r.Q("shiftGuid");
				var shift = Shift(shiftGuid);
				var station = S(shift, "StationGUID");
				// Currencies with cash in the box, and the default currency always.
				return ForStation("CurrencyItem", station).Select(c => (Currency: S(c, "CurGUID"), Name: S(c, "Name"), Cash: Cash(shiftGuid, S(c, "CurGUID"))))
					.Where(c => c.Cash != 0 || c.Currency == DefaultCurrency(station)).Select(c => new
					{
						CurrGUID = c.Currency,
						CurrencyName = c.Name,
						ExchangeAverage = c.Cash == 0 ? 1 : Cash(shiftGuid, c.Currency, true) / c.Cash,
						OpeningCash = D(Rows(shift, "CurrencyItems").FirstOrDefault(o => Is(o, "CurrencyGUID", c.Currency)), "OpeningCash"),
						ExpectedCash = c.Cash
					}).ToList();
			});
			On("POSShifts/GetShiftDigestInfo", r =>
			{
				var lines = Lines(r.Q("shiftGuid")).ToList();
				return lines.GroupBy(l => (l.Type, l.Currency, Card: l.Type == 8 ? l.Transaction : "")).Select(g =>
				{
					var same = lines.Where(l => l.Type == g.Key.Type && (l.Type != 8 || l.Transaction == g.Key.Card)).ToList();
					return new
					{
						TransactionGUID = g.First().Transaction,
						TransactionType = g.Key.Type,
						IsPayment = g.First().IsPayment,
						ExternalTransactionType = g.First().ExternalType,
						TransactionsCount = same.Select(l => l.Source).Distinct().Count(),
						SumTransactionTotal = same.Sum(l => l.Amount * l.Rate),
						CurrencyGUID = g.Key.Currency,
						AmountValue = g.Sum(l => l.Amount)
					};
				}).ToList();
			});
			On("POSShifts/GetShiftDigestDetails", r => Lines(r.Q("shiftGuid")).Select(l => new
			{
				TransactionType = l.Type,
				TransactionGuid = l.Transaction,
				ExternalTransactionType = l.ExternalType,
				l.IsPayment,
				Number = I(l.Source, "Number"),
				OpenDate = Get(l.Source, "OpenDate")?.DeepClone() ?? Get(l.Source, "Date")?.DeepClone(),
				CloseDate = Get(l.Source, "PaymentDate")?.DeepClone() ?? Get(l.Source, "Date")?.DeepClone(),
				Amount = Get(l.Source, "Net") != null ? (l.Type == 2 ? -1 : 1) * D(l.Source, "Net") : l.Amount,
				CustomerGuid = S(l.Source, "CustomerGUID") == "" ? null : S(l.Source, "CustomerGUID"),
				PartialAmount = l.Amount,
				CurrencyGUID = l.Currency,
				CurrencyValue = l.Rate
			}).ToList());
		}
	}
}
