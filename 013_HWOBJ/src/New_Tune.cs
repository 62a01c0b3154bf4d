/*
 * Defines an internal class with no fields; its constructor does nothing.
 */
using Gigabyte.Engine;





namespace HW_OBJ
{
    class New_Tune
    {
        public New_Tune()
        {
            
        }
    }   
}
