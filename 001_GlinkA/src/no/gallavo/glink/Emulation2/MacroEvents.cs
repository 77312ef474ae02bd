/*
 * Watches incoming characters for a queue of trigger strings and, as each trigger is seen in turn,
 * runs its paired macro through glmain.emu.processMacro. It can also keep a rolling record of
 * recent input. addEvent parses a spec into two parallel lists: eventRecipe holds the text to wait
 * for and waitFor holds the macro to run. HandleInput feeds each character in. Before any events
 * are added it only buffers the last 30 characters; afterwards it checks input against the entry
 * at evCounter. Once every entry has run, collecting stops and, unless recording, the emulator's
 * macroEvents is set to null.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace no.gallavo.glink.Emulation2
{
    public class MacroEvents
    {
        GlinkMain glmain;
        List<String> eventRecipe;
        List<String> waitFor;
        const String keySeparator = "^\"?";
        StringBuilder evIncomming;
        StringBuilder inRecord;
        int evCounter;
        bool collectingEvents;
        internal bool IsRecording;

        public MacroEvents(GlinkMain glmain)
        {
            this.glmain = glmain;
            evIncomming = new StringBuilder();
        }

        /// <summary>
        /// Wraps the recorded text in the same separator-and-quote form that addEvent parses, so a
        /// macro appended after it forms a trigger/macro pair; returns empty when nothing was
        /// recorded.
        /// </summary>
        public String getWaitForString()
        {
            if (inRecord != null && inRecord.Length > 0)
            {
                return keySeparator + inRecord.ToString() + "\"";
            }
            return String.Empty;
        }

        public void startRecording(int recordLen)
        {
            inRecord = new StringBuilder(recordLen);
            IsRecording = true;
        }

        public void addEvent(String eventString)
        {
            // The lists are created only on first use; later calls append after the existing
            // entries, and evCounter is not reset.
            if (waitFor == null)
            {
                eventRecipe = new List<string>();
                waitFor = new List<string>();
            }
            collectingEvents = true;
            int i;
            String key;
            String s = String.Empty;
            // Example: cmd^"?abc"run splits into cmd and abc"run, giving the pairs ("", cmd) and
            // (abc, run).
            String[] arr = eventString.Split(new string[] { keySeparator }, StringSplitOptions.None);
            // handle optional command (first arr element)
            key = arr[0];
            if (key.Length > 0)
            {
                // An empty trigger makes HandleInput run this macro on the very next input
                // character.
                eventRecipe.Add(String.Empty);
                waitFor.Add(key);
            }
            for (int j = 1; j < arr.Length; j++)
            {    // step in pairs  key -> result
                key = arr[j];
                i = key.IndexOf('"');
                // A quote at index 0 (an empty trigger) or no quote at all ends parsing, so any
                // remaining parts are ignored.
                if (i <= 0)
                {
                    break;
                }
                s = key.Substring(0, i);
                key = key.Substring(i + 1);
                if (key.Length > 0)
                {
                    eventRecipe.Add(s);
                    waitFor.Add(key);
                }
            }
            // Grows evIncomming to hold the longest trigger plus two characters, with a minimum of
            // 10.
            int ecLen = 10;
            for (int j = 0; j < eventRecipe.Count; j++)
            {
                if (eventRecipe[j].Length > ecLen)
                {
                    ecLen = eventRecipe[j].Length+2;
                }
            }
            if (evIncomming.Capacity < ecLen)
            {
                evIncomming.Capacity = ecLen;
            }
            // Checks input already buffered by pieceKey, so characters typed before events were
            // added can already match.
            checkKey();
        }

        void runMacro()
        {
            String macro = waitFor[evCounter];
            evCounter++;
            if (evCounter >= eventRecipe.Count)
            {       // all events are processed; shut down HandleInput()
                collectingEvents = false;
                if (!IsRecording)
                {
                    glmain.emu.macroEvents = null;
                }
            }
            // The buffer is cleared before processMacro so that matching for the next trigger
            // starts fresh.
            evIncomming.Clear();
            glmain.emu.processMacro(macro);
        }

        void recordKey(int c)
        {
            // Keeps only the last Capacity characters, a sliding window whose size is set by
            // startRecording.
            if (inRecord.Length >= inRecord.Capacity)
            {   // trim recording
                inRecord = inRecord.Remove(0,1);
            }
            inRecord = inRecord.Append((char)c);
        }

        void pieceKey(int c)
        {
            if (evIncomming.Length >= 30)
            {     // trim event string if key don't match anything
                evIncomming = evIncomming.Remove(0,1);
            }
            evIncomming = evIncomming.Append((char)c);
        }

        /// <summary>
        /// Drops leading characters until the buffer is a prefix of the current trigger, keeping
        /// the longest suffix that could still complete it, and fires only on an exact match.
        /// Example: with trigger abc and buffer xab, xab fails and ab is kept; a following c makes
        /// abc and runs the macro. If the buffer empties, nothing is kept.
        /// </summary>
        void checkKey()
        {
            bool subset = false;
            while (evIncomming.Length > 0)
            {
                if (eventRecipe[evCounter].StartsWith(evIncomming.ToString()))
                {
                    subset = true;
                }
                if (subset)
                {
                    if (eventRecipe[evCounter].Equals(evIncomming.ToString()))
                    {
                        runMacro();
                    }
                    return;
                }
                evIncomming = evIncomming.Remove(0,1);  // trim event string if incomming key don't match anything
            }
        }

        internal void HandleInput(int c)
        {
            if (IsRecording)
            {
                recordKey(c);
            }
            if (!collectingEvents)
            {
                pieceKey(c);
                return;
            }
            // For an empty trigger the macro runs on this character, and the character is not
            // added to the buffer.
            if (eventRecipe[evCounter].Length <= 0)
            {
                runMacro();
            }
            else
            {
                evIncomming = evIncomming.Append((char)c);
                checkKey();
            }
        }
    }
}
