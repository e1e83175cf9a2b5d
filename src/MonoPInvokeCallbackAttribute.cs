/*
 * Empty attribute whose constructor ignores its type argument and stores nothing.
 */
using System;

public sealed class MonoPInvokeCallbackAttribute : Attribute {

	public MonoPInvokeCallbackAttribute(Type type) {}
}
