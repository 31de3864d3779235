/*
 * Builds an id from four random numbers between 100000 and 999998 joined by glue, so the default
 * result is 27 characters long.
 */
using UnityEngine;

public class Numbers
{
    public static string MakeGUID(string glue = "-")
    {
        return "" + Random.Range(100000, 999999) + glue +
                    Random.Range(100000, 999999) + glue +
                    Random.Range(100000, 999999) + glue +
                    Random.Range(100000, 999999);
    }
}
