/*
 * Holds four string fields and has no behavior of its own.
 */
using UnityEngine;

public class RandomBoxData 
{
    public string Image;
    public string Icon;
    public string Text;
    public string Shadow;
}
