/*
 * Level condition for timer bombs, read from JSON, using locale key bombTimer.
 */
using System;
using Newtonsoft.Json.Linq;

[Serializable]
public class TimerBombLevelCondition : BaseLevelCondition
{
	public TimerBombLevelCondition (JToken source) : base(source)
	{
	}

	public override string localeName { get { return "bombTimer"; } }
}
