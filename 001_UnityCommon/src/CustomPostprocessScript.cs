/*
 * Declares an empty class with no fields or methods, so it has no behavior of its own.
 */
using UnityEngine;

public class CustomPostprocessScript {
}
