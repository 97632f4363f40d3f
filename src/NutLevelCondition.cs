/*
 * Level condition for collecting nuts, built from JSON, with locale key nuts.
 */
using System;
using Newtonsoft.Json.Linq;

[Serializable]
public class NutLevelCondition : BaseLevelCondition
{
	public NutLevelCondition (JToken source) : base(source)
	{
	}

	public override string localeName { get { return "nuts"; } }
}
