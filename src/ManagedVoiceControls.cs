/*
 * Turns spoken cockpit commands into SimConnect events for a Prepar3D session. Run connects to the
 * simulator and maps each command id to the simulator event ROTOR_BRAKE. It then builds a speech
 * grammar from the keys of the phrases table and starts continuous recognition on the default
 * audio device. Each recognized phrase is looked up in the same table, passed through confidence
 * checks, and transmitted with a per-command data value from 1000 to 1027. Because every command
 * shares one simulator event, that data value is the only thing that differs between commands. The
 * phrases table feeds both the grammar and the dispatch, so the two stay in step.
 */
using LockheedMartin.Prepar3D.SimConnect;
using System;
using System.Collections.Generic;
using System.Speech.Recognition;
using System.Threading;

namespace Managed_Voice_Controls
{
    /// <summary>
    /// Owns the SimConnect session and the speech engine for the life of the process. Use Run, or
    /// call Connect, BuildGrammar and Listen in that order, because each later step uses fields the
    /// earlier ones set.
    /// </summary>
    class ManagedVoiceControls
    {
        /// <summary>
        /// Created in Connect and used by OnSpeechRecognized to send every command; null until
        /// Connect succeeds.
        /// </summary>
        private SimConnect simconnect;
        /// <summary>
        /// Created in BuildGrammar; it holds the single Choices of all phrases that becomes the
        /// loaded grammar.
        /// </summary>
        private GrammarBuilder grammarBuilder;
        /// <summary>
        /// Created in BuildGrammar. Listen and clearGrammar use it, so BuildGrammar must run before
        /// either of them or they throw NullReferenceException.
        /// </summary>
        private SpeechRecognitionEngine recognitionEngine;
        /// <summary>
        /// Loop flag for Listen, which keeps blocking for as long as this is false.
        /// </summary>
        private bool done;

        /// <summary>
        /// Window message number passed to the SimConnect constructor together with Handle.
        /// </summary>
        const int WM_USER_SIMCONNECT = 0x0402;

        /// <summary>
        /// Client event ids sent to SimConnect. Each member except PLACEHOLDER is mapped to a
        /// simulator event in Connect and has its own case in OnSpeechRecognized.
        /// </summary>
        enum EVENTS
        {
            CLEANUP_NO_APU,
            CLEANUP,
            GEAR_UP,
            GEAR_DN,
            FLAPS_1,
            FLAPS_2,
            FLAPS_3,
            FLAPS_FULL,
            FLAPS_UP,
            BRAKE_CHECK,
            START_APU,
            SEAT_BELTS_OFF,
            LINEUP,
            TAKEOFF,
            EAI_ON,
            EAI_OFF,
            WAI_ON,
            WAI_OFF,
            FDS_OFF,
            CYCLE_FDS,
            FDS_ON,
            BIRD_ON,
            BIRD_OFF,
            SET_GA_ALT,
            FDS_OFF_BIRD_ON,
            NO_APU,
            TAXI_LIGHT_OFF,
            DISARM_DOORS,
            /// <summary>
            /// Target for phrases that are recognized but send nothing: it has no mapping in
            /// Connect and falls to the default case.
            /// </summary>
            PLACEHOLDER
        }

        /// <summary>
        /// Group argument for TransmitClientEvent; with GROUPID_IS_PRIORITY this value is read as a
        /// priority rather than a notification group.
        /// </summary>
        enum GROUPID
        {
            FLAG = 1
        }

        /// <summary>
        /// Window handle given to the SimConnect constructor; only this class can set it.
        /// </summary>
        public IntPtr Handle { get; private set; }
        /// <summary>
        /// Maps every phrase the recognizer may hear to its command. The keys become the grammar,
        /// so adding an entry here is enough to make a phrase both recognizable and dispatchable.
        /// Several phrases may share one command: for example, "flaps up" and "flaps zero" both
        /// give FLAPS_UP. Keys must be unique, or the initializer throws ArgumentException when the
        /// object is constructed.
        /// </summary>
        private Dictionary<string, EVENTS> phrases = new Dictionary<string, EVENTS>
        {
            { "after landing, no apu", EVENTS.CLEANUP_NO_APU },
            { "after landing, hold apu", EVENTS.CLEANUP_NO_APU },
            { "after landing, hold the apu", EVENTS.CLEANUP_NO_APU },
            { "after landing, leave the apu", EVENTS.CLEANUP_NO_APU },
            { "after landing, don't start the apu", EVENTS.CLEANUP_NO_APU },
            { "after landing", EVENTS.CLEANUP },
            { "check after landing, no apu", EVENTS.CLEANUP_NO_APU },
            { "check after landing, hold apu", EVENTS.CLEANUP_NO_APU },
            { "check after landing, hold the apu", EVENTS.CLEANUP_NO_APU },
            { "check after landing, leave the apu", EVENTS.CLEANUP_NO_APU },
            { "check after landing, don't start the apu", EVENTS.CLEANUP_NO_APU },
            { "check after landing", EVENTS.CLEANUP },
            { "gear up", EVENTS.GEAR_UP },
            { "gear down", EVENTS.GEAR_DN },
            { "flaps one", EVENTS.FLAPS_1 },
            { "flaps two", EVENTS.FLAPS_2 },
            { "flaps three", EVENTS.FLAPS_3 },
            { "flaps full", EVENTS.FLAPS_FULL },
            { "flaps up", EVENTS.FLAPS_UP },
            { "flaps zero", EVENTS.FLAPS_UP },
            { "brake check", EVENTS.BRAKE_CHECK },
            { "start the apu", EVENTS.START_APU },
            { "start the apu please", EVENTS.START_APU },
            { "start apu", EVENTS.START_APU },
            { "start apu please", EVENTS.START_APU },
            { "staraypeeyou", EVENTS.START_APU },
            { "startaypeeyou", EVENTS.START_APU },
            { "staraypeeyou please", EVENTS.START_APU },
            { "startaypeeyou please", EVENTS.START_APU },
            { "please start the apu", EVENTS.START_APU },
            { "please start apu", EVENTS.START_APU },
            { "seat belts off", EVENTS.SEAT_BELTS_OFF },
            { "seat belts sign off", EVENTS.SEAT_BELTS_OFF },
            { "lineup procedure", EVENTS.LINEUP },
            { "takeoff", EVENTS.TAKEOFF },
            { "takeoff runway", EVENTS.PLACEHOLDER },
            { "engine anti ice on", EVENTS.EAI_ON },
            { "engine anti ice off", EVENTS.EAI_OFF },
            { "wing anti ice on", EVENTS.WAI_ON },
            { "wing anti ice off", EVENTS.WAI_OFF },
            { "bird on", EVENTS.BIRD_ON },
            { "bird off", EVENTS.BIRD_OFF },
            { "flight directors off", EVENTS.FDS_OFF },
            { "flight directors off bird on", EVENTS.FDS_OFF_BIRD_ON },
            { "flight directors on", EVENTS.FDS_ON },
            { "recycle flight directors", EVENTS.CYCLE_FDS },
            { "recycle the flight directors", EVENTS.CYCLE_FDS },
            { "cycle flight directors", EVENTS.CYCLE_FDS },
            { "cycle the flight directors", EVENTS.CYCLE_FDS },
            { "set go around altitude", EVENTS.SET_GA_ALT },
            { "no apu", EVENTS.NO_APU },
            { "hold apu", EVENTS.NO_APU },
            { "hold the apu", EVENTS.NO_APU },
            { "no apu please", EVENTS.NO_APU },
            { "hold apu please", EVENTS.NO_APU },
            { "hold the apu please", EVENTS.NO_APU },
            { "taxi light off", EVENTS.TAXI_LIGHT_OFF },
            { "taxilight off", EVENTS.TAXI_LIGHT_OFF },
            { "taxilightoff", EVENTS.TAXI_LIGHT_OFF },
            { "please turn off the taxi light", EVENTS.TAXI_LIGHT_OFF },
            { "disarm doors", EVENTS.DISARM_DOORS },
            { "please disarm doors", EVENTS.DISARM_DOORS },
            { "disarm the doors", EVENTS.DISARM_DOORS },
            { "please disarm the doors", EVENTS.DISARM_DOORS }
        };
        /// <summary>
        /// Master switch read by OnSpeechRecognized; when false, every recognition result is
        /// ignored.
        /// </summary>
        private bool bVoiceRecognitionEnabled = true;

        public ManagedVoiceControls()
        {
        }

        /// <summary>
        /// Connect exits the process if it fails, so BuildGrammar and Listen only run with a live
        /// session. Listen does not return while done is false, so Run blocks the caller.
        /// </summary>
        public void Run()
        {
            Connect();
            BuildGrammar();
            Listen();
        }

        public void Connect()
        {
            // Any exception from opening the session or from mapping events ends the process
            // through the catch below.
            try
            {
                simconnect = new SimConnect("Managed Voice Control", this.Handle, ManagedVoiceControls.WM_USER_SIMCONNECT, null, 0);

                // Every command is mapped to the same simulator event, ROTOR_BRAKE. Commands are
                // told apart only by the data value that OnSpeechRecognized sends with each one.
                simconnect.MapClientEventToSimEvent(EVENTS.BIRD_OFF, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.BIRD_ON, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.BRAKE_CHECK, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.CLEANUP, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.CLEANUP_NO_APU, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.FLAPS_1, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.FLAPS_2, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.FLAPS_3, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.FLAPS_FULL, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.FLAPS_UP, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.GEAR_UP, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.GEAR_DN, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.START_APU, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.SEAT_BELTS_OFF, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.LINEUP, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.TAKEOFF, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.EAI_ON, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.EAI_OFF, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.WAI_ON, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.WAI_OFF, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.FDS_ON, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.FDS_OFF, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.CYCLE_FDS, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.FDS_OFF_BIRD_ON, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.SET_GA_ALT, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.NO_APU, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.NO_APU, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.TAXI_LIGHT_OFF, "ROTOR_BRAKE");
                simconnect.MapClientEventToSimEvent(EVENTS.DISARM_DOORS, "ROTOR_BRAKE");
            }
            catch
            {
                // No retry is made: exit code 1 is the only report of a failed connection.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Must run before Listen, which subscribes to and starts the engine created here.
        /// </summary>
        public void BuildGrammar()
        {
            grammarBuilder = new GrammarBuilder();
            recognitionEngine = new SpeechRecognitionEngine();
            // A single Choices holding every phrase, so each recognition result carries exactly
            // one whole phrase from the table as its text.
            Choices choices = new Choices();

            // Build grammar from phrases.
            foreach (KeyValuePair<string, EVENTS> phrase in phrases)
            {
                choices.Add(phrase.Key);
            }

            // Build the GrammarBuilder from the phrases list, then create a grammar from it.
            grammarBuilder.Append(choices);
            Grammar FSXPhrases = new Grammar(grammarBuilder);

            // Load the grammar into the recognition engine.
            recognitionEngine.SetInputToDefaultAudioDevice();
            // Audio input is bound before the grammar is loaded, but recognition itself only
            // starts in Listen.
            recognitionEngine.LoadGrammar(FSXPhrases);
        }

        /// <summary>
        /// The handler is attached before RecognizeAsync so that results arriving right after the
        /// start are not lost. Multiple mode keeps recognizing after each result instead of
        /// stopping at the first one.
        /// </summary>
        public void Listen()
        {
            // Create event handlers for speech events from the recognition engine.
            recognitionEngine.SpeechRecognized += new EventHandler<SpeechRecognizedEventArgs>(OnSpeechRecognized);

            // Listen for the phrases (asynchronously).
            recognitionEngine.RecognizeAsync(RecognizeMode.Multiple);

            // Keeps the calling thread, Main's in this program, alive while the engine raises
            // results in the background; it polls done every millisecond.
            while (!done)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Runs in three steps: gate, look up, then transmit. Results under 0.9 confidence are
        /// dropped for every command, and GEAR_DN adds a stricter check of its own. For example, a
        /// result at 0.91 passes the gate here, but gear down still sends nothing.
        /// </summary>
        public void OnSpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            if (e.Result.Confidence < 0.9 || !bVoiceRecognitionEnabled)
            {
                return;
            }
            // The recognized text is expected to be one of the phrase keys, because the grammar
            // was built only from them. Any other text would throw KeyNotFoundException here.
            switch (phrases[e.Result.Text])
            {
                case EVENTS.BIRD_OFF:
                    // Data values run from 1000 to 1027, one per command, in the order of these
                    // cases. This number is the only per-command difference in the transmitted
                    // ROTOR_BRAKE event.
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.BIRD_OFF, 1000, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.BIRD_ON:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.BIRD_ON, 1001, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.BRAKE_CHECK:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.BRAKE_CHECK, 1002, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.CLEANUP:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.CLEANUP, 1003, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.CLEANUP_NO_APU:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.CLEANUP_NO_APU, 1004, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.CYCLE_FDS:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.CYCLE_FDS, 1005, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.EAI_OFF:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.EAI_OFF, 1006, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.EAI_ON:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.EAI_ON, 1007, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.FDS_OFF:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FDS_OFF, 1008, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.FDS_ON:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FDS_ON, 1009, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.FLAPS_1:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FLAPS_1, 1010, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.FLAPS_2:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FLAPS_2, 1011, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.FLAPS_3:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FLAPS_3, 1012, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.FLAPS_FULL:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FLAPS_FULL, 1013, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.FLAPS_UP:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FLAPS_UP, 1014, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.GEAR_DN:
                    // Stricter than the 0.9 gate above, and the test is strictly greater: a result
                    // at exactly 0.92 is rejected, while 0.93 is sent.
                    if (e.Result.Confidence > 0.92)
                    {
                        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.GEAR_DN, 1015, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    }
                    break;
                case EVENTS.GEAR_UP:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.GEAR_UP, 1016, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.LINEUP:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.LINEUP, 1017, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.SEAT_BELTS_OFF:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.SEAT_BELTS_OFF, 1018, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.START_APU:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.START_APU, 1019, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.TAKEOFF:
                    if (e.Result.Confidence >= 0.9)
                    {
                        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.TAKEOFF, 1020, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    }
                    break;
                case EVENTS.WAI_OFF:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.WAI_OFF, 1021, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.WAI_ON:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.WAI_ON, 1022, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.FDS_OFF_BIRD_ON:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FDS_OFF_BIRD_ON, 1023, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.SET_GA_ALT:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.SET_GA_ALT, 1024, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.NO_APU:
                    if (e.Result.Confidence >= 0.9)
                    {
                        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.NO_APU, 1025, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    }
                    break;
                case EVENTS.TAXI_LIGHT_OFF:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.TAXI_LIGHT_OFF, 1026, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                case EVENTS.DISARM_DOORS:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.DISARM_DOORS, 1027, GROUPID.FLAG, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    break;
                // Reached by PLACEHOLDER, as with "takeoff runway": the phrase is recognized but
                // no event is sent.
                default:
                    break;
            }
        }

        /// <summary>
        /// Removes every grammar from the engine, so no phrase can be recognized until a grammar is
        /// loaded again. The engine must already exist from BuildGrammar.
        /// </summary>
        public void clearGrammar()
        {
            recognitionEngine.UnloadAllGrammars();
        }
    }
}
