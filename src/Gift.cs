/*
 * Plain gift data pairs a GiftType with an int value, alongside a serializable text and hex-color
 * style.
 */
using System;

public class Gift
{
	public GiftType Type;
	public int Value;
}

[Serializable]
public class TextStyle
{
	public string Text;
	public string ColorHex;
}
