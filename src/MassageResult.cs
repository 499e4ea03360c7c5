/*
 * One news item from the server; date is in milliseconds since the epoch, since Massage divides it
 * by 1000.
 */
using UnityEngine;

[System.Serializable]
public class MassageResult
{
    public string text;
    public string title;
    public long date;
}
