/*
 * Checks how commands are refused and how the report is laid out. Malformed CMD_ and -type
 * commands must each give their info text without starting a payment. The report's layout must
 * follow kvitteringFormat, and a card name full of markup characters must read back unchanged.
 * Status texts come from the code file, with a fallback for codes it does not list.
 */
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Verifone.Vim.Api;
using VimNetWork;
using Xunit;

namespace JALVEREL.Tests
{
    public class RuleTests
    {
        [Fact]
        public void RunnersRefuseBadFieldsWithAStatusText()
        {
            using (var program = new RunningProgram())
            {
                // Each refused line is paired with the info text it must give, which AwaitInfo
                // expects in the form "line - text". Zero, negative and comma amounts in -type
                // form are each refused separately.
                var refused = new[]
                {
                    ("CMD_BETAL", "Der skal angives beløb"),
                    ("CMD_BETAL;abc;E1", "Ugyldigt beløb: abc"),
                    ("CMD_BETAL;-5,00;E1", "Ugyldigt beløb: -5,00"),
                    ("CMD_BETAL;0,00;E1", "Beløbet skal være positivt."),
                    ("CMD_BETAL;10,00;", "Der skal angives et ECR transaktions ID"),
                    ("CMD_UDBETAL;10,00;E1", "Der skal angives beløb og password"),
                    ("-type card", "Der skal angives beløb"),
                    ("-type card -amount 12,50", "Ugyldigt beløb: 12,50"),
                    ("-type cancel -amount 100", "Der skal angives beløb og password"),
                    ("-type cancel -amount 100 -password ", "Ingen transaktion til at annullere."),
                };
                foreach (var (line, text) in refused)
                {
                    program.Send(line);
                    program.AwaitInfo(line + " - " + text);
                }
                // No line in the list may start a payment, so "Starter betaling" must never reach
                // the info file.
                Assert.DoesNotContain("Starter betaling", program.Info);
            }
        }

        [Theory]
        [InlineData("XML", "<BELOB_MODTAGET>2500</BELOB_MODTAGET>", "<STATUSTXTDK>Godkendt</STATUSTXTDK>")]
        [InlineData("JSON", "\"BELOB_MODTAGET\": 2500,", "\"STATUSKODE\": \"000\",")]
        [InlineData("ELMENIA", "0;0;0;0\r\n<TOTAL>2500</TOTAL>", "<REFID>E-22</REFID>")]
        public void ReportLayoutFollowsKvitteringFormat(string format, string first, string second)
        {
            using (var program = new RunningProgram(s => s.kvitteringFormat = format))
            {
                // The card name holds quotes, an ampersand and angle brackets, so the report must
                // escape them for XElement or JObject to give them back literally.
                StandInTerminal.CardBrand = "Visa \"A&B\" <DK>";
                program.Send("CMD_BETAL;25,00;E-22");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                Assert.Contains(first, program.Report);
                Assert.Contains(second, program.Report);
                // The receipt, with its line breaks and the card name, reads back as it was sent.
                var receipt = format == "JSON" ? (string)JObject.Parse(program.Report)["KVITTERING"]
                    : XElement.Parse("<r>" + program.Report + "</r>").Element("KVITTERING").Value;
                Assert.Contains("\nVisa \"A&B\" <DK> ", receipt);

                // A balance of 1 declines the next payment, and the failure marker depends on the
                // format: "9;9;9;9" for ELMENIA and "FEJL" for the others.
                StandInTerminal.CardBalance = 1m;
                program.Send("CMD_BETAL;25,00;E-23");
                program.AwaitStatus("TRANSAKTION_FEJL");
                Assert.Contains(format == "ELMENIA" ? "9;9;9;9" : "FEJL", program.Report);
            }
        }

        [Fact]
        public void StatusCodesComeFromTheCodeFile()
        {
            // Going by the assertions, a later line for code 116 replaces the earlier one. A line
            // without three fields gives no entry, so it reads as Unknown error, and an unlisted
            // code such as "---" gives "Ukendt fejl".
            GlobalVariable.ParseErrorCodes(new[] { "000;Approved;Godkendt", "kort linje", "116;Old;Gammel", "116;Not sufficient funds;Ikke dækning" });
            Assert.Equal("Ikke dækning", GlobalVariable.GetErrorText("116").TextDanish);
            Assert.Equal("Unknown error", GlobalVariable.GetErrorText("kort linje").TextEnglish);
            Assert.Equal("Ukendt fejl", GlobalVariable.GetErrorText("---").TextDanish);
        }
    }
}
