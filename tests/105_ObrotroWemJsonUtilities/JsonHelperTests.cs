/*
 * Round-trips values through JsonHelper and pins down how each reader treats missing or empty
 * input. Serialize and Deserialize handle typed objects, while DeserializeObject and
 * DeserializeExpandoObject give dynamic access. GetSimpleJsonProperty and ToStringDictionary read
 * single members, and report data carries its own type. Registry values are packed with their REG_
 * type name and unpacked back to registry form.
 */
using System;
using System.Collections.Generic;
using Obrotro.Wem.JsonUtilities;
using Xunit;

namespace Tests.ObrotroWemJsonUtilities
{
    public class JsonHelperTests
    {
        /// <summary>
        /// These are plain public properties, so the serializer can fill them in both directions.
        /// </summary>
        public class Item
        {
            public string Name { get; set; }
            public List<string> Processes { get; set; }
        }

        [Fact]
        public void SerializeRoundTripsAndIndentsOnRequest()
        {
            var item = new Item { Name = "a", Processes = new List<string> { "x.exe" } };
            string json = JsonHelper.Serialize(item, false);

            var back = JsonHelper.Deserialize<Item>(json);
            Assert.Equal("a", back.Name);
            Assert.Equal(new[] { "x.exe" }, back.Processes);
            // Unindented output is a single line; passing true adds newlines.
            Assert.DoesNotContain("\n", json);
            Assert.Contains("\n", JsonHelper.Serialize(item, true));
        }

        [Fact]
        public void DeserializeObjectTakesNestedMembersBack()
        {
            // As EventTriggerData reads its Events: a member of a parsed object is passed back in.
            dynamic data = JsonHelper.DeserializeObject(@"{""Events"":[{""Type"":1,""UserProcesses"":[""a.exe""]}]}");
            // data.Events is a member of the parsed object, not a string. DeserializeObject
            // accepts it and returns an enumerable of dynamic items.
            System.Collections.IEnumerable events = JsonHelper.DeserializeObject(data.Events);
            foreach (dynamic item in events)
            {
                List<string> processes = JsonHelper.DeserializeObject<List<string>>(item.UserProcesses);
                Assert.Equal(new[] { "a.exe" }, processes);
            }
            Assert.NotNull(events);
            // An absent member and an empty string both give null rather than throwing.
            Assert.Null(JsonHelper.DeserializeObject(data.Missing));
            Assert.Null(JsonHelper.DeserializeObject(""));
        }

        [Fact]
        public void ExpandoObjectExposesMembers()
        {
            dynamic val = JsonHelper.DeserializeExpandoObject(@"{""Type"":""ProcessStart"",""Pid"":12}");
            string type = val.Type;
            Assert.Equal("ProcessStart", type);
        }

        [Fact]
        public void SimplePropertyReadsValuesAndDefaultsWhenMissing()
        {
            string output = @"{""result"":[""line1"",""line2""],""exit_code"":3}";
            Assert.Equal(new[] { "line1", "line2" }, JsonHelper.GetSimpleJsonProperty<List<string>>(output, "result"));
            Assert.Equal(3, output.GetSimpleJsonProperty<int>("exit_code"));
            // A missing key or null input yields default(T): null for string, and for the enum its
            // zero value, which is Sunday.
            Assert.Null(output.GetSimpleJsonProperty<string>("error"));
            Assert.Equal(DayOfWeek.Sunday, ((string)null).GetSimpleJsonProperty<DayOfWeek>("TriggerType"));
        }

        [Fact]
        public void StringDictionaryKeepsNonStringValuesAsJson()
        {
            var dict = JsonHelper.ToStringDictionary(@"{""a"":""x"",""b"":2,""c"":true,""d"":{""e"":1}}");
            Assert.Equal("x", dict["a"]);
            // Non-string values come back as their raw JSON text, so 2 becomes "2", true becomes
            // lowercase "true", and a nested object stays compact JSON.
            Assert.Equal("2", dict["b"]);
            Assert.Equal("true", dict["c"]);
            Assert.Equal(@"{""e"":1}", dict["d"]);
            Assert.Empty(((string)null).ToStringDictionary());
        }

        [Fact]
        public void ReportDataComesBackAsItsOwnType()
        {
            // The packed report data records its type, so the untyped GetReportData can rebuild an
            // Item.
            string json = JsonHelper.SetReportData(new Item { Name = "scan" });

            var typed = Assert.IsType<Item>(JsonHelper.GetReportData(json));
            Assert.Equal("scan", typed.Name);
            Assert.Equal("scan", JsonHelper.GetReportData<Item>(json).Name);
            Assert.Null(JsonHelper.GetReportData<Item>(null));
        }

        [Fact]
        public void RegValueDataUnpacksToTheRegistryForm()
        {
            string valueType;

            Assert.Equal("text", JsonHelper.UnpackRegValueData(JsonHelper.PackRegValueData("REG_SZ", "text"), out valueType));
            Assert.Equal("REG_SZ", valueType);

            Assert.Equal(new byte[] { 1, 2, 255 }, JsonHelper.UnpackRegValueData(JsonHelper.PackRegValueData("REG_BINARY", new byte[] { 1, 2, 255 }), out valueType));
            Assert.Equal(new[] { "a", "b" }, JsonHelper.UnpackRegValueData(JsonHelper.PackRegValueData("REG_MULTI_SZ", new[] { "a", "b" }), out valueType));

            // The group policy utility stores a DWORD through Convert.ToUInt32.
            object dword = JsonHelper.UnpackRegValueData(JsonHelper.PackRegValueData("REG_DWORD", 4294967295u), out valueType);
            // The unpacked DWORD is only compared through Convert.ToUInt32, because the test does
            // not pin down its boxed numeric type.
            Assert.Equal(uint.MaxValue, Convert.ToUInt32(dword));
            Assert.Equal("REG_DWORD", valueType);

            // Input that is not JSON throws instead of returning null.
            Assert.ThrowsAny<Exception>(() => JsonHelper.UnpackRegValueData("not json", out valueType));
        }
    }
}
