/*
 * Holds the Animals enum; Invalid is its last member, after the eleven named kinds.
 */
using UnityEngine;

public class GlobalAttributes
{
    public enum Animals
    {
        Mouse,
        Owl,
        Snail,
        Crab,
        Bug,
        Parrot,
        Octopus,
        Butterfly,
        Bat,
        Spider,
        Flower,
        Invalid,
    }
}
