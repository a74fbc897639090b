/*
 * A serializable special offer record with an id, title, price, image name and a RelatedOffer int.
 */
using System;

[Serializable]
public class SpecialOffer
{
	public int Id;
	public string Title;
	public Price Price;
	public int RelatedOffer;
	public string imageName;
}
