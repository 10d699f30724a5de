/*
 * A MonoBehaviour component that declares no fields, methods or behaviour.
 */
using UnityEngine;


public class AdManager : MonoBehaviour
{
  
}
