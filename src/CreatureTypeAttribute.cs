/*
 * An empty Unity PropertyAttribute that carries no data and serves only as a marker on fields.
 */
using UnityEngine;

public class CreatureTypeAttribute : PropertyAttribute 
{
}
