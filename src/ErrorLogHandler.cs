using UnityEngine;

/// <summary>
/// Component of the error log prefab that GameManager holds (errorLogHandlerPrefab). GameManager
/// never creates it and nothing calls it, so it carries no behaviour of its own.
/// </summary>
public class ErrorLogHandler : MonoBehaviour
{
}
