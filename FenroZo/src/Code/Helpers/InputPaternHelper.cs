/*
 * Checks text against a list of regular expressions while it is being typed, and against one final
 * expression once it is complete. A failed check raises OnUpdate with an earlier accepted value,
 * so a subscriber can put that value back. Update keeps the last text that matched any of the
 * partial patterns. UpdateFinal keeps the last text that matched the final pattern. The two
 * methods share initial, which is the first text Update accepts until UpdateFinal replaces it.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FenroZo.Code.Helpers
{
    public class InputPaternHelper
    {
        /// <summary>
        /// Regex.Match succeeds on a match anywhere in the text, so a pattern has to be anchored to
        /// test the whole string.
        /// </summary>
        List<Regex> Patern = new List<Regex>();
        Regex FinalPatern;
        string initial;
        public delegate void eText(string text);
        public event eText OnUpdate;
        string validated = "";

        public InputPaternHelper(string[] paterns, string final)
        {
            foreach (string s in paterns)
            {
                Patern.Add(new Regex(s));
            }
            FinalPatern = new Regex(final);
        }

        public bool Update(string text)
        {
            foreach (Regex p in Patern)
            {
                // Stops at the first pattern that matches. A success does not raise OnUpdate. If
                // the list is empty, no text is ever accepted.
                if (p.Match(text).Success)
                {
                    validated = text;
                    
                    if (initial == null)
                    {
                        initial = text;
                    }
                    return true;
                }
            }

            if (OnUpdate != null)
            {
                // Sends the last accepted text, which is "" if none has been accepted yet.
                OnUpdate(validated);
            }

            return false;
        }
        
        public bool UpdateFinal(string text)
        {
            if (FinalPatern.Match(text).Success)
            {
                initial = text;
                return true;
            }

            if (OnUpdate != null)
            {
                // Sends the last fully matched text, or the first one Update accepted. This is
                // null if neither method has accepted anything.
                OnUpdate(initial);
            }

            return false;
        }
    }
}
