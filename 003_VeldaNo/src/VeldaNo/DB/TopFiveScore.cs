/*
 * Holds player name lists and FastSecond values for two modes, Norm and Challenge; the lists start
 * empty and the numbers start at zero.
 */
using System.Collections.Generic;

namespace VeldaNo.DB
{
    public class TopFiveScore
    {
        public List<string> playerNameList_Norm = new List<string>();
        public List<string> playerNameList_Challenge = new List<string>();
        public int FastSecond_Norm = 0;
        public int FastSecond_Challenge = 0;
    }
}
