/*
 * Checks argument parsing: SetOptions expands abbreviated names, joins a repeated option's values
 * with commas, strips quotes and reads a bare name as the value "true", while Options turns the
 * filer or serial argument into the query field and a padded, comma-joined value list and sets the
 * date range from the weeks count.
 */
using System;
using Galdalor.CmDownload.Utilities;
using Xunit;

namespace GaldaLor.Tests.CmDownload
{
    public class SetOptionsTests
    {
        [Fact]
        public void AbbreviationsExpandRepeatedNamesJoinAndBareNamesAreFlags()
        {
            // -zip is followed by -d, another name, so both are flags; weeks was never given and
            // reads null.
            var options = new SetOptions(new[] { "-f", "a", "--c", "x", "-c", "'y'", "-zip", "-d" });

            Assert.Equal("a", options["filer"]);
            Assert.Equal("x,y", options["command"]);
            Assert.Equal("true", options["zip"]);
            Assert.Equal("true", options["dirserial"]);
            Assert.Null(options["weeks"]);
        }
    }

    /// <summary>
    /// Options are static, so these cases run one after another in one class.
    /// </summary>
    public class OptionsTests
    {
        [Fact]
        public void DigitsArePaddedSystemIdsAndFilerWinsOverSerial()
        {
            Options.SetAllOptions(new[] { "-filer", "12345,678", "-serial", "S1" });
            Assert.Equal("system_id", Options.Field);
            Assert.Equal("0000012345,0000000678", Options.Params);

            // Doubled and trailing commas leave no empty ids.
            Options.SetAllOptions(new[] { "-filer", "12345,,678," });
            Assert.Equal("0000012345,0000000678", Options.Params);

            Options.SetAllOptions(new[] { "-filer", "filer1" });
            Assert.Equal("hostname", Options.Field);
            Assert.Equal("filer1", Options.Params);

            Options.SetAllOptions(new[] { "-serial", "S1" });
            Assert.Equal("sys_serial_no", Options.Field);
            Assert.Equal("S1", Options.Params);
        }

        [Fact]
        public void WeeksSetTheRangeEndingNowAndDefaultToOne()
        {
            Options.SetAllOptions(new[] { "-filer", "1" });
            Assert.Equal(1, Options.Weeks);
            Assert.Equal(Options.EndDate.AddDays(-7), Options.StartDate);

            Options.SetAllOptions(new[] { "-filer", "1", "-weeks", "4" });
            Assert.Equal(Options.EndDate.AddDays(-28), Options.StartDate);
            Assert.InRange(Options.EndDate, DateTime.Now.AddMinutes(-1), DateTime.Now);

            // A non-numeric weeks value throws the base Exception type, which Assert.Throws
            // matches exactly.
            Assert.Throws<Exception>(() => Options.SetAllOptions(new[] { "-filer", "1", "-weeks", "x" }));
        }
    }
}
