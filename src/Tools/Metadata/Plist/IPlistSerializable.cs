/*
 * Contract for objects that convert themselves to and from a property-list dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using Tools.Common;

namespace Tools.Metadata.Plist
{
public interface IPlistSerializable
{
	void FromPlistDictionary(IDictionary plist);
	IDictionary ToPlistDictionary();
}
}
