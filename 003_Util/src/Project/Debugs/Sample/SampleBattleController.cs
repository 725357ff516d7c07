/*
 * Battle controller variant whose empty Initialize override does nothing and does not call the
 * base implementation.
 */
namespace Project.Debugs.Sample
{
    public class SampleBattleController : BattleController
    {
        protected override void Initialize() { }
    }
}
