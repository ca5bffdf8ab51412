/*
 * Static integer mode values: ADD is 0, MERGE is 1 and NO_ADD is 2.
 */
namespace TorroNor
{
    public class CreationMode
    {
        public static int ADD = 0;
        public static int MERGE = 1;
        public static int NO_ADD = 2;
    }

}
