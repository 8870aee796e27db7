/*
 * Runs WelneFen.exe through a PipeSession and checks its JSON and XML replies against the card
 * file TaxCardX.json in the client folder. Start points TAXCARDX_STORE at a new temporary file
 * before the session is created and usually opens the card with init, so issued invoices, stock
 * and reports never carry over between tests. Requests are JSON objects with operate, keyPwd,
 * businessId and inputJson; replies come back as JSON dictionaries or as XML whose output element
 * the helpers pick out. Each test sends a request by business id and compares numbers, totals and
 * stock before and after.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// WelneFen on the tax-card stand-in, through its pipe; each test on a card store of its own.
    /// </summary>
    public class WelneFenTests
    {
        /// <summary>
        /// JavaScriptSerializer turns JSON objects into Dictionary&lt;string, object&gt;, arrays
        /// into ArrayList and whole numbers into int, which is why the tests cast to ArrayList and
        /// compare codes such as RetCode with int values.
        /// </summary>
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        /// <summary>
        /// Read once for the whole class; tests compare the card's tax code, device number, kinds
        /// and volumes with what the program reports.
        /// </summary>
        private static readonly Dictionary<string, object> Card = Json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(Client.Dir, "TaxCardX.json")));
        /// <summary>
        /// Only the tail of a red-letter form: it starts after InvNo and closes RedInvReqBill and
        /// input, so the test must prepend the opening elements; it carries one line of -100.00
        /// with -13.00 tax at rate 0.13.
        /// </summary>
        private const string Form = "<Szlb>1</Szlb><IsMutiRate>0</IsMutiRate><Date>20250301</Date><BuyerName>上海甲乙有限公司</BuyerName><BuyTaxCode>91310000AB12345678</BuyTaxCode><SellerName/><SellTaxCode/><Amount>-100.00</Amount><TaxRate>0.13</TaxRate><Tax>-13.00</Tax><ReqMemo>2</ReqMemo><SPBMBBH>32.0</SPBMBBH><SLBZ>0</SLBZ><RedInvReqBillMx><GoodsMx><GoodsName>笔记本电脑</GoodsName><GoodsUnit/><GoodsPrice/><GoodsTaxRate>0.13</GoodsTaxRate><GoodsGgxh/><GoodsNum/><GoodsJE>-100.00</GoodsJE><GoodsSE>-13.00</GoodsSE><HS_BZ>0</HS_BZ><SPBM>1090511030000000000</SPBM><QYSPBM/><SYYHZCBZ>0</SYYHZCBZ><YHZC/><LSLBZ/></GoodsMx></RedInvReqBillMx></RedInvReqBill></input>";

        /// <summary>Starts WelneFen on a new card store and opens the card unless told not to.</summary>
        private static PipeSession Start(bool open = true)
        {
            Environment.SetEnvironmentVariable("TAXCARDX_STORE", Path.Combine(Path.GetTempPath(), "taxcard" + Guid.NewGuid().ToString("N") + ".json"));
            var session = new PipeSession("WelneFen.exe");
            if (open)
            {
                // A correct password must answer RetCode 1011, otherwise the test stops here.
                Assert.Equal(1011, Init(session, "123456")["RetCode"]);
            }
            return session;
        }

        private static Dictionary<string, object> Init(PipeSession session, string password)
        {
            return Json.Deserialize<Dictionary<string, object>>(session.Ask(Json.Serialize(new { operate = "init", keyPwd = password })));
        }

        private static string Ask(PipeSession session, int id, object input)
        {
            // A string input is sent as it is and anything else is serialised first, so inputJson
            // is always JSON held as text inside the outer request.
            return session.Ask(Json.Serialize(new { operate = "business", keyPwd = "123456", businessId = id, inputJson = input as string ?? Json.Serialize(input) }));
        }

        private static Dictionary<string, object> AskJson(PipeSession session, int id, object input)
        {
            return Json.Deserialize<Dictionary<string, object>>(Ask(session, id, input));
        }

        /// <summary>
        /// Throws when the reply has no data entry, for example on a refusal.
        /// </summary>
        private static Dictionary<string, object> Data(Dictionary<string, object> reply)
        {
            return (Dictionary<string, object>)reply["data"];
        }

        /// <summary>The &lt;output&gt; of an XML reply.</summary>
        private static XElement Output(string reply)
        {
            // Single throws unless the reply holds exactly one output element.
            return XDocument.Parse(reply).Descendants("output").Single();
        }

        /// <summary>
        /// One goods line with rate 0.13 and fphxz "0" unless told otherwise; a line with fphxz "2"
        /// followed by one with "1" is stored as a discounted line and its discount, as the invoice
        /// test shows.
        /// </summary>
        private static string Line(string name, string je, string se, string fphxz = "0", string sl = "0.13", string spbm = "1090511030000000000")
        {
            return Json.Serialize(new { kcje = "", fphxz, spbm, je, hsbz = "0", dj = "", sl, se, spmc = name, spsm = "", ggxh = "", dw = "", spsl = "", slbs = "", zzstsgl = "", yhzcbs = "0", zxbm = "" });
        }

        /// <summary>
        /// The lines go into a single group under fyxm when qdbz is "0" and under qdxm for any
        /// other value.
        /// </summary>
        private static string Invoice(string kind, string qdbz, params string[] lines)
        {
            return "{\"fplxdm\":\"" + kind + "\",\"tspz\":\"00\",\"ghdwmc\":\"上海甲乙有限公司\",\"ghdwsbh\":\"91310000AB12345678\",\"ghdwyhzh\":\"\",\"ghdwdzdh\":\"\",\"xhdwyhzh\":\"\",\"xhdwdzdh\":\"\",\"zhsl\":\"0.13\",\"kpr\":\"张三\",\"fhr\":\"\",\"skr\":\"\",\"queueId\":\"Q1\",\"yfpdm\":\"\",\"yfphm\":\"\",\"hcyy\":\"\",\"bz\":\"\",\"tzdbh\":\"\",\"qdbz\":\""
                + qdbz + "\",\"" + (qdbz == "0" ? "fyxm" : "qdxm") + "\":[{\"group\":[" + string.Join(",", lines) + "]}]}";
        }

        /// <summary>
        /// Issues a kind 004 invoice with one line of 100.00 and 13.00 tax; the result must be the
        /// string "true", not a boolean.
        /// </summary>
        private static Dictionary<string, object> Issue(PipeSession session, string qdbz)
        {
            var reply = AskJson(session, 515, Invoice("004", qdbz, Line("笔记本电脑", "100.00", "13.00")));
            Assert.Equal("true", reply["result"]);
            return Data(reply);
        }

        /// <summary>
        /// The fields the print, void and query calls use to find an invoice; fpdm and fphm come
        /// from the issued invoice.
        /// </summary>
        private static object Named(Dictionary<string, object> invoice)
        {
            return new { type = "004", fplxdm = "004", printName = "HP LaserJet", left = "0", top = "0", fpdm = invoice["fpdm"], fphm = invoice["fphm"] };
        }

        /// <summary>
        /// Single throws unless the reply holds exactly one FPCX element.
        /// </summary>
        private static XElement Query(PipeSession session, Dictionary<string, object> invoice)
        {
            return XDocument.Parse(Ask(session, 1284, Named(invoice))).Descendants("FPCX").Single();
        }

        [Fact]
        public void Init_OpensTheCardWithItsIdentity_AndRefusesAnEmptyPassword()
        {
            using (var session = Start(false))
            {
                // An empty password is refused and leaves the card closed, so the business call
                // right after it is refused too.
                Assert.Equal("证书口令为空", Init(session, "")["RetMsg"]);
                Assert.Equal("金税盘未开启", AskJson(session, 513, new { fplxdm = "004" })["msg"]);
                var card = Init(session, "123456");
                // MachineNo is turned into text because the reply's ExtNo is a string while the
                // card file may hold a number.
                Assert.Equal(new object[] { 1011, Card["TaxCode"], Card["DeviceNo"], Card["CorpName"], Card["MachineNo"].ToString() },
                    new[] { card["RetCode"], card["TaxNo"], card["DiskNo"], card["CompanyName"], card["ExtNo"] });
                Assert.Equal("true", AskJson(session, 513, new { fplxdm = "004" })["result"]);
            }
        }

        [Fact]
        public void Invoice_TakesTheNextNumber_SumsItsLines_AndLowersTheStock()
        {
            using (var session = Start())
            {
                var before = Data(AskJson(session, 513, new { fplxdm = "004" }));
                // hjje adds amounts and taxes: 100.00 + 13.00 − 10.00 − 1.30 + 20.00 + 2.60 =
                // 124.3, and the discount line appears as 折扣(10%) because −10.00 on 100.00 is ten
                // percent.
                var issued = Data(AskJson(session, 515, Invoice("004", "0", Line("笔记本电脑", "100.00", "13.00", "2"), Line("笔记本电脑", "-10.00", "-1.30", "1"), Line("鼠标", "20.00", "2.60"))));
                // The invoice takes exactly the code and number reported before it.
                Assert.Equal(new[] { before["fpdm"], before["fphm"] }, new[] { issued["fpdm"], issued["fphm"] });
                Assert.Equal(124.3, Convert.ToDouble(issued["hjje"]), 6);
                Assert.Equal(new[] { "笔记本电脑", "折扣(10%)", "鼠标" }, Query(session, issued).Descendants("XMMC").Select(e => e.Value));
                // Both ids must report the next number one higher and the stock count one lower
                // after a single invoice.
                foreach (var id in new[] { 513, 772 })
                {
                    var after = Data(AskJson(session, id, new { fplxdm = "004" }));
                    Assert.Equal(int.Parse((string)before["fphm"]) + 1, int.Parse((string)after["fphm"]));
                    Assert.Equal(int.Parse((string)before["count"]) - 1, int.Parse((string)after["count"]));
                }

                // A motor-vehicle invoice has no goods list: its total is split by its rate.
                var fields = "pybs ghfsbh ghdwmc sfzhm cllx cpxh cd hgzh jkzmsh sjdh fdjhm cjhm scqymc dh zh dz khyh dw xcrs yfpdm yfphm slbs zzstsgl yhzcbs zxbm".Split(' ').ToDictionary(k => k, k => "");
                fields["cpxh"] = "BYD7005BEV";
                fields["spbm"] = "1090305020000000000";
                fields["fplxdm"] = "005";
                fields["zzssl"] = "0.13";
                fields["jshj"] = "113000.00";
                var vehicle = Data(AskJson(session, 515, fields));
                // The total of 113000.00 at rate 0.13 splits into 113000 / 1.13 = 100000.00 amount
                // and 13000.00 tax.
                var found = XDocument.Parse(Ask(session, 1284, new { type = "005", fplxdm = "005", fpdm = vehicle["fpdm"], fphm = vehicle["fphm"] })).Descendants("FPCX").Single();
                Assert.Equal(new[] { "100000.00", "13000.00", "113000.00" }, new[] { "HJJE", "HJSE", "JSHJ" }.Select(n => found.Element(n).Value));
            }
        }

        [Fact]
        public void Invoice_RefusedByTheCard_AnswersItsReason_AndIssuesNothing()
        {
            using (var session = Start())
            {
                var before = Data(AskJson(session, 513, new { fplxdm = "004" }));
                // A line with spbm "109" is refused with a message naming the code.
                var badCode = AskJson(session, 515, Invoice("004", "0", Line("鼠标", "20.00", "2.60", spbm: "109")));
                Assert.Equal(new object[] { "false", "商品和服务税收分类编码不正确：109" }, new[] { badCode["result"], badCode["msg"] });
                // A rate of 0.17 outside the card's rates is refused as well.
                var badRate = AskJson(session, 515, Invoice("004", "0", Line("鼠标", "20.00", "3.40", sl: "0.17")));
                Assert.Equal(new object[] { "false", "税率0.17不在授权范围内" }, new[] { badRate["result"], badRate["msg"] });
                var after = Data(AskJson(session, 513, new { fplxdm = "004" }));
                // Neither refusal may use up a number or lower the stock.
                Assert.Equal(new[] { before["fphm"], before["count"] }, new[] { after["fphm"], after["count"] });
            }
        }

        [Fact]
        public void PrintVoidAndQuery_FindTheInvoice_OrAnswerThatItIsMissing()
        {
            using (var session = Start())
            {
                // One invoice without a list (qdbz "0") and one with a list (qdbz "1").
                var plain = Issue(session, "0");
                var listed = Issue(session, "1");
                Assert.Equal("true", AskJson(session, 519, Named(plain))["result"]);
                Assert.Equal("true", AskJson(session, 775, Named(listed))["result"]);
                // Id 775 succeeds only for the invoice that has a list.
                Assert.Equal("该发票没有销货清单", AskJson(session, 775, Named(plain))["msg"]);
                // After id 524 for the plain invoice, its ZFBZ reads Y while the listed one stays
                // N.
                Assert.Equal("true", AskJson(session, 524, Named(plain))["result"]);
                Assert.Equal(new[] { "Y", "N" }, new[] { Query(session, plain), Query(session, listed) }.Select(e => e.Element("ZFBZ").Value));

                // A number no invoice carries; id 1284 answers it with plain text rather than XML,
                // and ids 524 and 519 answer false.
                var missing = new Dictionary<string, object> { ["fpdm"] = plain["fpdm"], ["fphm"] = "99999999" };
                Assert.Equal("发票不存在：" + plain["fpdm"] + "-99999999", Ask(session, 1284, Named(missing)));
                Assert.Equal("false", AskJson(session, 524, Named(missing))["result"]);
                Assert.Equal("false", AskJson(session, 519, Named(missing))["result"]);
            }
        }

        [Fact]
        public void StatusRatesAndQualification_ComeFromTheCard()
        {
            using (var session = Start())
            {
                // The DATA element holds Base64 of GB2312 text, which parses as XML whose Dqbh
                // must equal the card's device number.
                var envelope = XDocument.Parse(Ask(session, 1796, "")).Root;
                var status = XDocument.Parse(Encoding.GetEncoding("GB2312").GetString(Convert.FromBase64String(envelope.Element("DATA").Value))).Root;
                Assert.Equal(Card["DeviceNo"], status.Element("Jssbxx").Element("Dqbh").Value);

                // The expected rates of each kind join Slv1 and Slv2, split on ';' and drop
                // empties and repeats: "0.13;0.09;" with "0.13;" gives 0.13 and 0.09; kinds and
                // listed entries are compared in the same order.
                var rates = AskJson(session, 521, "");
                Assert.Equal(new object[] { "true", "004007026005", Card["DeviceNo"] }, new[] { rates["result"], rates["invoiceTypeCode"], rates["Dqbh"] });
                var kinds = ((ArrayList)Card["Kinds"]).Cast<Dictionary<string, object>>().ToList();
                var listed = ((ArrayList)Data(rates)["taxRate"]).Cast<Dictionary<string, object>>().ToList();
                for (var i = 0; i < kinds.Count; i++)
                {
                    var expected = ((string)kinds[i]["Slv1"] + kinds[i]["Slv2"]).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct();
                    Assert.Equal(expected, ((ArrayList)listed[i]["taxRate"]).Cast<string>());
                    Assert.Equal(Convert.ToDouble(kinds[i]["Limit"]), double.Parse((string)listed[i]["dzkpxe"]));
                }

                var qualification = AskJson(session, 4359, "");
                // Here result is a boolean true, unlike the string "true" of other replies, and
                // TaxQualification is 1.
                Assert.Equal(new object[] { true, "004007026005", 1 }, new[] { qualification["result"], qualification["invoiceTypeCode"], Data(qualification)["TaxQualification"] });
            }
        }

        [Fact]
        public void RedLetterForm_UploadedForAnIssuedInvoice_IsDownloadedByItsNumber()
        {
            using (var session = Start())
            {
                var blue = Issue(session, "0");
                var form = "<input><fplxdm>004</fplxdm><RedInvReqBill><ReqBillNo>SQ1</ReqBillNo><BillType>0</BillType><TypeCode>" + blue["fpdm"] + "</TypeCode><InvNo>" + blue["fphm"] + "</InvNo>" + Form;
                // The form names the invoice just issued; the first upload answers code 0.
                var uploaded = Output(Ask(session, 1285, form));
                Assert.Equal("0", uploaded.Element("returncode").Value);
                // Uploading the same form again answers TZD0061.
                Assert.Equal("TZD0061", Output(Ask(session, 1285, form)).Element("returncode").Value);

                // The number the upload answers finds the form again, carrying the request number,
                // the invoice's code and number and the card's tax code and device number.
                var number = uploaded.Element("xxbbh").Value;
                var downloaded = Output(Ask(session, 1286, "<input><fplxdm>004</fplxdm><sqqsrq/><sqzzrq/><xxbbh>" + number + "</xxbbh></input>"));
                Assert.Equal("0", downloaded.Element("returncode").Value);
                var bill = downloaded.Descendants("RedInvReqBill").Single();
                Assert.Equal(new[] { number, "SQ1", blue["fpdm"], blue["fphm"], Card["TaxCode"], Card["DeviceNo"] },
                    new[] { "ResBillNo", "ReqBillNo", "TypeCode", "InvNo", "ReqNsrsbh", "Sbbh" }.Select(n => bill.Element(n).Value));
            }
        }

        [Fact]
        public void TaxReport_ThenWriteBack_WhichNeedsTheReportFirst()
        {
            using (var session = Start())
            {
                const string input = "<input><fplxdm>004</fplxdm></input>";
                // Id 1288 is refused until id 1287 has run, so the order of the two calls matters.
                Assert.Equal("尚未抄报，不能反写监控", Output(Ask(session, 1288, input)).Element("returnmsg").Value);
                var report = Output(Ask(session, 1287, input));
                Assert.Equal(new[] { "004", "0" }, new[] { report.Element("fplxdm").Value, report.Element("returncode").Value });
                Assert.Equal("0", Output(Ask(session, 1288, input)).Element("returncode").Value);
            }
        }

        [Fact]
        public void PurchasedVolumes_GoIntoStock_AndTheNextInvoiceComesFromThem()
        {
            using (var session = Start())
            {
                // The offered volumes must match the card's Bureau entries by code and in order.
                var offers = Output(Ask(session, 1793, "")).Descendants("group").ToList();
                Assert.Equal(((ArrayList)Card["Bureau"]).Cast<Dictionary<string, object>>().Select(v => (string)v["Code"]), offers.Select(g => g.Element("fpdm").Value));
                // The 007 stock before buying, compared after the loop.
                var stock = int.Parse((string)Data(AskJson(session, 772, new { fplxdm = "007" }))["count"]);

                foreach (var offer in offers)
                {
                    var fields = "<fplx_dm>" + offer.Element("fplx_dm").Value + "</fplx_dm><fpdm>" + offer.Element("fpdm").Value + "</fpdm><fphm_q>" + offer.Element("fphm_q").Value + "</fphm_q><fphm_z>" + offer.Element("fphm_z").Value + "</fphm_z>";
                    Assert.Equal("写盘成功", Output(Ask(session, 1794, "<input><fplxdm/><gpxx><group>" + fields + "</group></gpxx></input>")).Descendants("errMsg").Single().Value);
                    // Each offer is written with 1794 and then taken with 1795, which must answer
                    // the offer's last number.
                    var taken = Output(Ask(session, 1795, "<input><gpxxrtn><group>" + fields + "</group></gpxxrtn></input>"));
                    Assert.Equal(offer.Element("fphm_z").Value, taken.Descendants("fphm_z").Single().Value);
                }
                // Once all are taken, nothing is offered any more, and 1798 lists each volume with
                // syfs equal to the offer's fs.
                Assert.Empty(Output(Ask(session, 1793, "")).Descendants("group"));
                var volumes = Output(Ask(session, 1798, "")).Descendants("group").ToList();
                Assert.All(offers, o => Assert.Contains(volumes, v => v.Element("fpdm").Value == o.Element("fpdm").Value && v.Element("syfs").Value == o.Element("fs").Value));
                // Only the first offer's fs is added to the 007 count.
                Assert.Equal(stock + int.Parse(offers[0].Element("fs").Value), int.Parse((string)Data(AskJson(session, 772, new { fplxdm = "007" }))["count"]));

                // A kind 026 invoice at 0.06 must take the second offer's code and its first
                // number.
                var issued = Data(AskJson(session, 515, Invoice("026", "0", Line("咨询服务", "1000.00", "60.00", sl: "0.06"))));
                Assert.Equal(new[] { offers[1].Element("fpdm").Value, offers[1].Element("fphm_q").Value }, new[] { issued["fpdm"], issued["fphm"] });
            }
        }

        [Fact]
        public void UnsupportedIds_AnswerNotSupported()
        {
            using (var session = Start())
            {
                // Each of these ids answers result false as a boolean, returnCode "1" as a string
                // and the same message.
                foreach (var id in new[] { 1289, 1797, 4000 })
                {
                    var reply = AskJson(session, id, "");
                    Assert.Equal(new object[] { false, "1", "该版本开票软件暂不支持此功能。" }, new[] { reply["result"], reply["returnCode"], reply["msg"] });
                }
            }
        }
    }
}
