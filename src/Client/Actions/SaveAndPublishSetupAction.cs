/*
 * Variant of SaveSetupAction that turns on Publish in its constructor and reports its own action
 * type.
 */
namespace Ralvitra.Client.Actions
{
	internal class SaveAndPublishSetupAction : SaveSetupAction
	{
		public SaveAndPublishSetupAction(Model model)
			: base(model)
		{
			Publish = true;
		}

		public override ActionType Type
		{
			get { return ActionType.SaveAndPublishSetup; }
		}
	}
}
