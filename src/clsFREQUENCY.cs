/*
 * Holds two public fields, sAmp and lPhDur, with no behavior.
 */
namespace ExpSuite
{
    internal class clsFREQUENCY
    {
        public double sAmp;
        public int lPhDur;
    }
}
