/*
 * Exposes a fixed API version number, returning 1 as a double.
 */
using System;

namespace RenviNex
{
    public class BaseApi
    {
        public static double Version()
        {
            return 1;
        }
    }
}
