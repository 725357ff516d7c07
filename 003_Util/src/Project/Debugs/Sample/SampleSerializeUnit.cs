/*
 * Resolves a team and index to the live unit on SampleController.Instance: the single Ally for
 * Ally, otherwise Enemys at Index.
 */
using System;

namespace Project.Debugs.Sample
{
	public class SampleSerializeUnit : SerializeUnit
	{
		public override Unit Value
		{
			get
			{
				if (Team == Unit.TeamType.Ally)
					return SampleController.Instance.Ally;
				else
					return SampleController.Instance.Enemys[Index];
			}
		}


		public SampleSerializeUnit(Unit.TeamType team, int index) : base(team, index) { }
	}
}
