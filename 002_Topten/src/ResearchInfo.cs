/*
 * Research entry: name, description, props it unlocks and a list of access-level strings.
 */
using System.Collections.Generic;

public class ResearchInfo {
	public string name;
	public string description;
	public List<PropPrototypeId> unlockedProps = new List<PropPrototypeId>();
	public List<string> accessLevels = new List<string>();
}
