/*
 * Carries one load request as plain public fields: a LoadRequestType tag, a path, two strings,
 * five integers, and delegate fields with many signatures, one per callback shape. The class has
 * no methods, so which fields and which callback go with each type is up to the code that fills
 * and reads it.
 */
using UnityEngine;
using System;

[System.Serializable]
public class LoadRequest {
	
	public LoadRequestType type;
	public string path;
	public string indexString;
	public string indexString2;
	public int index;
	public int index2;
	public int index3;
	public int index4;
	public int index5;
	
	public Action action;
	public Action<string> stringCallback;
	public Action<Action> actionCallback;
	public Action<string, Action<Action>, Action> stringActionCallback;

	public Action<byte[]> byteCallback;
	public Action<byte[], int> byteIntCallback;
	public Action<byte[], int, int> byteIntIntCallback;
	public Action<byte[], int, int, int> byteIntIntIntCallback;
	public Action<byte[], int, Action<Action>, Action> byteIntActionCallback;
	public Action<byte[], string, int, int, int, bool> byteStringIntCallback;
	public Action<byte[], string, string, int, int, int, bool> byteStringStringIntIntIntCallback;
	public Action<byte[], string, string> byteStringStringCallback;
	public Action<byte[], string, string, int, bool> byteStringStringIntCallback;
	public Action<byte[], int, int, int, int, int> byteIntFiveCallback;
	
}
