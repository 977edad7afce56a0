/*
 * Serializable holder for one float version number, starting at 1.0.
 */
using UnityEngine;
using System.Xml.Serialization;

public class XMLVersionNumber : XMLSaveAndLoad<XMLVersionNumber> {
	public float versionNumber = 1.0f;
	public XMLVersionNumber() {

	}
}
