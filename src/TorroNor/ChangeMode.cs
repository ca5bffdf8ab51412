/*
 * Static integer mode values: CHANGE is 0 and NO_CHANGE is 1.
 */
namespace TorroNor
{

    public class ChangeMode
    {
        public static int CHANGE = 0;
        public static int NO_CHANGE = 1;
    }

}
