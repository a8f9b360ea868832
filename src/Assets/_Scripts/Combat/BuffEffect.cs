/*
 * Adds nothing to StatChangeEffect, so all its behavior comes from that base.
 */
using UnityEngine;


public class BuffEffect : StatChangeEffect
{}
