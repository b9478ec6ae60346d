/*
 * Model pairing a character name with a list of message strings.
 */
using System.Collections.Generic;

namespace App.Model
{
    public class AdvLog : ModelBase
    {
        public string charaname;
        public List<string> messages;
    }
}
