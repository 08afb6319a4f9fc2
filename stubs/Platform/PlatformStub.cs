// Stand-in for every outside server the project talks to (the e-commerce platforms, the central
// order service, the exchange service, BaiSon and the JD cloud service). Not the real servers:
// it keeps its data in memory, loaded from a JSON file, and answers each method from that data
// and the request. POST /{method} takes JSON and answers {"code":0|1,"message":"...","data":...};
// GET /data shows the whole state.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Platform
{
    public class PlatformStub
    {
        private readonly JObject _data;

        public PlatformStub(JObject data)
        {
            _data = data;
        }

        /// <summary>
        /// args: --urls http://127.0.0.1:PORT data.json (the data file last)
        /// </summary>
        public static WebApplication Start(string[] args)
        {
            var stub = new PlatformStub(Parse(File.ReadAllText(args[^1])));
            var builder = WebApplication.CreateBuilder(args[..^1]);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            app.MapGet("/data", () => Json(stub._data));
            app.MapPost("/{method}", async (string method, HttpRequest request) =>
            {
                var body = Parse(await new StreamReader(request.Body).ReadToEndAsync());
                lock (stub)
                {
                    return Json(stub.Handle(method, body));
                }
            });
            app.StartAsync().Wait();
            return app;
        }

        private static JObject Parse(string json)
        {
            return JObject.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
        }

        private static IResult Json(JToken token)
        {
            return Results.Text(token.ToString(Formatting.None), "application/json");
        }

        public JObject Handle(string method, JObject req)
        {
            switch (method)
            {
                case "GetOption":
                    return _data["options"]?[(string)req["name"]] is JToken option ? Ok(option) : Error("没有配置 " + req["name"]);
                case "goods.get":
                    return Ok(new JArray(Find("goods", req)));
                case "stock.update":
                    return Update("goods", req, "WebBarcodeNum", "Quantity", "Quantity");
                case "orders.get":
                    return Ok(new JArray(Find("orders", req)));
                case "modifysku.get":
                    return Ok(new JArray(Find("modifysku", req)));
                case "central.split":
                    return Keep("splits", req, Order(req, req["orderId"]) is JObject order && req["splitData"].SelectMany(p => p["goodsDetailData"])
                        .GroupBy(g => (string)g["subOnlineOrderId"]).All(g => order["Lines"].Any(l => (string)l["EOrderGoodsID"] == g.Key && g.Sum(x => (int)x["quantity"]) <= (int)l["Quantity"])),
                        "拆单与订单 " + req["orderId"] + " 的明细不符");
                case "xiaodian.trace.batch.record":
                    var unknown = req["trace_list"].Where(t => Order(req, t["order_id"]) == null).Select(t => (string)t["order_id"]).ToList();
                    return Keep("traces", req, unknown.Count == 0, "订单不存在：" + string.Join(",", unknown));
                case "vip.jitx.orders.get":
                    return Ok(new JArray(Find("orders", req).Where(o => (string)o["OrderType"] == "JITX")));
                case "vip.jitx.changewarehouse.get":
                    return Ok(new JArray(Find("changewarehouse", req)));
                case "vip.oxo.outstock":
                case "vip.jitx.feedback":
                    return PerItem(method, req, "EOrderID", id => Order(req, id) != null);
                case "qimen.fulllink":
                    return Update("orders", req, "EOrderID", "Status", "FullLinkStatus");
                case "qimen.tradeuser.add":
                    return Once("tradeusers", req, "shop");
                case "safelog.upload":
                    return Keep("safelogs", req, true, "");
                case "central.order.cancel":
                case "exchange.order.cancel":
                    return Once(method, req, "retailOrderID");
                case "central.order.refuse":
                    return Once(method, req, "orderId");
                case "refunds.get":
                    return Ok(new JArray(Find("refunds", req)));
                case "grandsale.options.get":
                    return Ok(_data["grandsale"] ?? new JObject());
                case "ag.intentrefund.get":
                    return Ok(new JArray(Find("intentrefunds", req)));
                case "ag.sendgoods.cancel":
                    var refunds = Find("refunds", new JObject { ["shop"] = req["shop"] }).ToList();
                    return PerItem(method, req, "RefundId", id => refunds.Any(r => (string)r["RefundId"] == (string)id));
                case "tmc.user.permit":
                    return Find("tmcpermits", req).Any() ? Ok() : Error("店铺 " + req["shop"] + " 未开通售后权限");
                case "tmc.group.add":
                    return Once("tmcgroups", req, "shop", "name");
                default:
                    return Error("未知方法 " + method);
            }
        }

        private JArray Items(string collection)
        {
            return (JArray)(_data[collection] ??= new JArray());
        }

        /// <summary>
        /// The shop's records of a collection, filtered by whatever the request names: ids
        /// (EOrderID), barcodes (BarCode), status (Status), from and to (Modified).
        /// </summary>
        private IEnumerable<JObject> Find(string collection, JObject req)
        {
            return Items(collection).Cast<JObject>().Where(x => (string)x["shop"] == (string)req["shop"]
                && In(req["ids"], x["EOrderID"]) && In(req["barcodes"], x["BarCode"])
                && (req["status"] == null || (string)x["Status"] == (string)req["status"])
                && (req["from"] == null || Time(x["Modified"]) >= Time(req["from"]))
                && (req["to"] == null || Time(x["Modified"]) <= Time(req["to"])));
        }

        private JObject Order(JObject req, JToken eOrderID)
        {
            return Find("orders", new JObject { ["shop"] = req["shop"], ["ids"] = new JArray(eOrderID) }).FirstOrDefault();
        }

        /// <summary>
        /// Keeps the request in a collection when it is acceptable, else refuses it.
        /// </summary>
        private JObject Keep(string collection, JObject req, bool acceptable, string message)
        {
            if (!acceptable)
            {
                return Error(message);
            }
            Items(collection).Add(req);
            return Ok();
        }

        /// <summary>
        /// Answers each item (key, IsSuccess, Msg), keeping those it accepts.
        /// </summary>
        private JObject PerItem(string collection, JObject req, string key, Func<JToken, bool> held)
        {
            var answers = new JArray();
            foreach (var item in req["items"])
            {
                bool accepted = held(item[key]);
                if (accepted)
                {
                    Items(collection).Add(item);
                }
                answers.Add(new JObject { [key] = item[key], ["IsSuccess"] = accepted, ["Msg"] = accepted ? "" : "不存在 " + item[key] });
            }
            return Ok(answers);
        }

        /// <summary>
        /// Keeps the request unless one with the same keys was kept before.
        /// </summary>
        private JObject Once(string collection, JObject req, params string[] keys)
        {
            return Keep(collection, req, !Items(collection).Any(x => keys.All(k => (string)x[k] == (string)req[k])), "已处理过：" + string.Join(",", keys.Select(k => req[k])));
        }

        private static bool In(JToken list, JToken value)
        {
            return list == null || !list.Any() || list.Any(v => (string)v == (string)value);
        }

        private static DateTime Time(JToken value)
        {
            return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets field on the shop's record whose key equals each item's key (from the item's
        /// valueField); refuses the whole request when an item names a record it doesn't hold.
        /// </summary>
        private JObject Update(string collection, JObject req, string key, string valueField, string field)
        {
            var records = Find(collection, new JObject { ["shop"] = req["shop"] }).ToList();
            var items = req["items"].Cast<JObject>().ToList();
            var missing = items.Where(i => !records.Any(r => (string)r[key] == (string)i[key])).Select(i => (string)i[key]).ToList();
            if (missing.Count > 0)
            {
                return Error("不存在：" + string.Join(",", missing));
            }
            foreach (var item in items)
            {
                records.First(r => (string)r[key] == (string)item[key])[field] = item[valueField];
            }
            return Ok();
        }

        private static JObject Ok(JToken data = null)
        {
            return new JObject { ["code"] = 0, ["message"] = "", ["data"] = data };
        }

        private static JObject Error(string message)
        {
            return new JObject { ["code"] = 1, ["message"] = message };
        }
    }
}
