/*
 * Declares a SocialGamingNetwork subclass that adds no members of its own.
 */
using UnityEngine;

#pragma warning disable 0219,0168,0414

public class SGN_GameCenter : SocialGamingNetwork
{
}
