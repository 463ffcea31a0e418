/*
 * Shows the node only when the base check passes and the saved boolean flag, XORed with
 * invertFlag, is true.
 */
using Braveland.GameData;
using LitJson;

public class FlagVisualScript : VisualScript
{
    public string flag;
    public bool invertFlag;
    
    public override bool CheckEnabled()
    {
        return base.CheckEnabled() && Save.Current.Variables.Data.Bool(flag) ^ invertFlag;
    }
}
