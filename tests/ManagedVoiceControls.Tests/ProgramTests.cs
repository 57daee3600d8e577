using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Managed_Voice_Controls.Tests
{
    /// <summary>
    /// Starts the built program, types utterances on its standard input as the stand-in
    /// recognizer hears them, and reads what the stand-in simulator prints.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Types the utterances, then "disarm doors" as an end marker, and returns every line the
        /// simulator printed before the marker's "ROTOR_BRAKE 1027". Utterances are heard in
        /// order on one thread, so nothing typed before the marker can print after it.
        /// </summary>
        private static List<string> Say(params string[] utterances)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "ManagedVoiceControls.dll") + "\"");
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process program = Process.Start(start))
            {
                try
                {
                    foreach (string utterance in utterances)
                    {
                        program.StandardInput.WriteLine(utterance);
                    }
                    program.StandardInput.WriteLine("disarm doors");
                    program.StandardInput.Flush();
                    Assert.StartsWith("SimConnect:", program.StandardOutput.ReadLine());
                    List<string> printed = new List<string>();
                    string line;
                    while ((line = program.StandardOutput.ReadLine()) != "ROTOR_BRAKE 1027")
                    {
                        Assert.NotNull(line);
                        printed.Add(line);
                    }
                    return printed;
                }
                finally
                {
                    program.Kill();
                }
            }
        }

        [Fact]
        public void SpokenCommandReachesTheSimulatorWithItsCode()
        {
            Assert.Equal(new[] { "ROTOR_BRAKE 1015" }, Say("gear down"));
        }

        [Fact]
        public void EveryCommandSendsItsOwnCodeAndSharedPhrasesTheSameOne()
        {
            // DISARM_DOORS, 1027, is the end marker that Say types after these.
            List<string> printed = Say(
                "bird off", "bird on", "brake check", "after landing", "after landing, no apu",
                "cycle flight directors", "engine anti ice off", "engine anti ice on",
                "flight directors off", "flight directors on", "flaps one", "flaps two",
                "flaps three", "flaps full", "flaps up", "gear down", "gear up", "lineup procedure",
                "seat belts off", "start the apu", "takeoff", "wing anti ice off", "wing anti ice on",
                "flight directors off bird on", "set go around altitude", "no apu", "taxi light off",
                "flaps zero", "check after landing, don't start the apu", "staraypeeyou please",
                "hold the apu please", "please turn off the taxi light");
            List<string> expected = new List<string>();
            for (int code = 1000; code <= 1026; code++)
            {
                expected.Add("ROTOR_BRAKE " + code);
            }
            expected.AddRange(new[] { "ROTOR_BRAKE 1014", "ROTOR_BRAKE 1004", "ROTOR_BRAKE 1019", "ROTOR_BRAKE 1025", "ROTOR_BRAKE 1026" });
            Assert.Equal(expected, printed);
        }

        [Fact]
        public void ConfidenceGatesDropUnsureResults()
        {
            // Below 0.9 nothing is sent; gear down needs more than 0.92, and the takeoff and
            // no apu checks let 0.9 through as the general gate does.
            Assert.Equal(
                new[] { "ROTOR_BRAKE 1016", "ROTOR_BRAKE 1015", "ROTOR_BRAKE 1020", "ROTOR_BRAKE 1025" },
                Say("0.89 gear up", "0.9 gear up", "0.92 gear down", "0.93 gear down", "0.9 takeoff", "0.9 no apu"));
        }

        [Fact]
        public void PlaceholderPhraseSendsNothing()
        {
            Assert.Empty(Say("takeoff runway"));
        }

        [Fact]
        public void PhraseOutsideTheTableIsNotRecognized()
        {
            Assert.Empty(Say("hello", "gear", "gear down now"));
        }
    }
}
