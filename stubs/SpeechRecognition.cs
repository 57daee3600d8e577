// Stand-in for System.Speech.Recognition, whose package restores but works on Windows only, and
// these machines have no microphone. It holds only the members that src/ calls: the default audio
// device is standard input, and each line typed there is one utterance, such as "gear down", that
// may begin with the confidence the recognizer gives it, such as "0.91 gear down".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace System.Speech.Recognition
{
    /// <summary>
    /// How long asynchronous recognition goes on; Multiple goes on until the input ends.
    /// </summary>
    public enum RecognizeMode
    {
        Multiple
    }

    /// <summary>
    /// A set of alternative phrases, any one of which may be said.
    /// </summary>
    public class Choices
    {
        internal readonly List<string> Phrases = new List<string>();

        public void Add(string phrase)
        {
            Phrases.Add(phrase);
        }
    }

    /// <summary>
    /// Builds the phrases of a grammar: each appended set of choices follows the ones before it.
    /// </summary>
    public class GrammarBuilder
    {
        internal List<string> Phrases = new List<string>();

        public void Append(Choices alternateChoices)
        {
            if (Phrases.Count == 0)
            {
                Phrases = new List<string>(alternateChoices.Phrases);
                return;
            }
            List<string> sequences = new List<string>();
            foreach (string start in Phrases)
            {
                foreach (string end in alternateChoices.Phrases)
                {
                    sequences.Add(start + " " + end);
                }
            }
            Phrases = sequences;
        }
    }

    /// <summary>
    /// The phrases an engine can recognize, fixed when the grammar is made.
    /// </summary>
    public class Grammar
    {
        internal readonly List<string> Phrases;

        public Grammar(GrammarBuilder builder)
        {
            Phrases = new List<string>(builder.Phrases);
        }
    }

    /// <summary>
    /// What was recognized: a phrase of a loaded grammar and the confidence from 0 to 1.
    /// </summary>
    public class RecognitionResult
    {
        public string Text { get; }
        public double Confidence { get; }

        internal RecognitionResult(string text, double confidence)
        {
            Text = text;
            Confidence = confidence;
        }
    }

    public class SpeechRecognizedEventArgs : EventArgs
    {
        public RecognitionResult Result { get; }

        internal SpeechRecognizedEventArgs(RecognitionResult result)
        {
            Result = result;
        }
    }

    /// <summary>
    /// Hears utterances from its input and raises SpeechRecognized for each one that matches a
    /// phrase of a loaded grammar, ignoring case and surrounding spaces.
    /// </summary>
    public class SpeechRecognitionEngine
    {
        private readonly List<Grammar> grammars = new List<Grammar>();
        private TextReader input;

        public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;

        /// <summary>
        /// Takes standard input as the audio device.
        /// </summary>
        public void SetInputToDefaultAudioDevice()
        {
            input = Console.In;
        }

        public void LoadGrammar(Grammar grammar)
        {
            lock (grammars)
            {
                grammars.Add(grammar);
            }
        }

        public void UnloadAllGrammars()
        {
            lock (grammars)
            {
                grammars.Clear();
            }
        }

        /// <summary>
        /// Returns at once and hears utterances on a background thread until the input ends.
        /// </summary>
        public void RecognizeAsync(RecognizeMode mode)
        {
            if (input == null)
            {
                throw new InvalidOperationException("No input is set for the recognizer.");
            }
            Thread listener = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    Hear(line);
                }
            });
            listener.IsBackground = true;
            listener.Start();
        }

        /// <summary>
        /// Reads one utterance: an optional leading confidence, 1 when absent, then the words.
        /// </summary>
        private void Hear(string utterance)
        {
            string words = utterance.Trim();
            double confidence;
            int space = words.IndexOf(' ');
            if (space > 0 && double.TryParse(words.Substring(0, space), NumberStyles.Float, CultureInfo.InvariantCulture, out confidence))
            {
                words = words.Substring(space + 1).Trim();
            }
            else
            {
                confidence = 1;
            }
            string phrase = null;
            lock (grammars)
            {
                foreach (Grammar grammar in grammars)
                {
                    phrase = grammar.Phrases.Find(p => string.Equals(p, words, StringComparison.OrdinalIgnoreCase));
                    if (phrase != null)
                    {
                        break;
                    }
                }
            }
            if (phrase != null && SpeechRecognized != null)
            {
                SpeechRecognized(this, new SpeechRecognizedEventArgs(new RecognitionResult(phrase, confidence)));
            }
        }
    }
}
