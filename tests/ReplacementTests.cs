using System.Linq;
using ModelReplacement;
using ModelReplacement.AvatarBodyUpdater;
using NeilModel;
using UnityEngine;
using Xunit;

// The game's rig (Host.GameRig) has a leg of 1.2 and an arm of 0.9. The placeholder Neil has a leg
// of 0.8 and an arm of 0.6, his shoulders 1.5 and his hips 1.0 above his soles, and his hips' rest
// pose turned -90 degrees about x, so the hips' up is world +z.
[Collection("Game session")]
public class ReplacementTests
{
    public ReplacementTests() => GameSession.ResetSettings();

    private static GameObject Dress(string suit, (string, Vector3)[] rig = null)
    {
        var player = Host.MakePlayer("Player", rig ?? Host.GameRig);
        ModelReplacementAPI.WearSuit(player, suit);
        return player.GetComponent<NeilReplacement>()?.replacementModel;
    }

    // An API whose copy of the model comes with a scale of its own.
    public class ApiScaled : NeilReplacement
    {
        internal static Vector3 Scale;

        protected override void AddModelScripts()
        {
            replacementModel.transform.localScale = Scale;
            base.AddModelScripts();
        }
    }

    [Fact]
    public void A_suit_in_SuitNames_fits_Neil_to_the_wearer()
    {
        Plugin.GenerateViewModel.Value = true;
        GameObject model = null;
        string log = GameSession.LogOf(() => model = Dress("Neil Blue"));
        // Arms: (0.9 / 0.6 + 1.8379 * 1.2 / 1.5) / 2 = 1.485; hips up by 1.485 * 1.0 - 1.1868 * 1.2.
        Assert.Equal(1.485f, model.transform.localScale.y, 3);
        // The API's copy of the template already has the wearer's size.
        Assert.DoesNotContain("API scale", log);
        var offsets = model.GetComponent<OffsetBuilder>();
        Assert.Equal("(0.000, 0.000, 0.061)", offsets.rootPositionOffset.ToString("0.000"));
        Assert.True(offsets.GenerateViewModel && model.activeSelf);
        Assert.Null(Dress("Default"));
    }

    [Fact]
    public void Legs_fit_takes_the_leg_ratio_and_the_multiplier_is_clamped()
    {
        Plugin.FitTo.Value = "Legs";
        Assert.Equal(1.5f, Dress("Neil").transform.localScale.x, 3);
        Plugin.ScaleMultiplier.Value = 9f;
        Assert.Equal(7.5f, Dress("Neil").transform.localScale.x, 3);
        Plugin.ScaleMultiplier.Value = 0f;
        Assert.Equal(0.3f, Dress("Neil").transform.localScale.x, 3);
    }

    [Fact]
    public void The_hips_offset_is_added_and_turned_into_the_hips_rest_frame()
    {
        Plugin.FitTo.Value = "Legs";
        Plugin.HipsOffset.Value = 0.25f;
        // 0.25 + 1.5 * 1.0 - 1.1868 * 1.2 = 0.326 up.
        Assert.Equal("(0.000, 0.000, 0.326)", Dress("Neil").GetComponent<OffsetBuilder>().rootPositionOffset.ToString("0.000"));
    }

    [Fact]
    public void A_rig_with_other_bone_names_gets_the_default_size_until_a_good_one_is_measured()
    {
        Assert.Contains("[Warning: Neil Model] The player rig has unexpected bone names; using the default size.", GameSession.StartLog);
        Assert.Equal(1.23f, GameSession.FirstWearer.replacementModel.transform.localScale.x, 3);
        // The first good read is kept: a later, larger rig keeps the size measured first.
        Dress("Neil");
        Assert.Equal(1.485f, Dress("Neil", Host.GameRig.Select(b => (b.Name, b.Position * 2f)).ToArray()).transform.localScale.x, 3);
    }

    [Fact]
    public void An_unusable_API_scale_is_replaced_and_dead_bodies_then_get_the_size_too()
    {
        ApiScaled.Scale = new Vector3(1.49f, 1.485f, 1.485f);
        var near = Host.MakePlayer("Player", Host.GameRig).gameObject.AddComponent<ApiScaled>();
        Assert.Equal(1.49f, near.replacementModel.transform.localScale.x);

        ApiScaled.Scale = new Vector3(float.NaN, 1.485f, 1.485f);
        var body = Host.MakePlayer("Player", Host.GameRig).gameObject.AddComponent<ApiScaled>();
        Assert.Equal(1.485f, body.replacementModel.transform.localScale.x, 3);
        body.replacementDeadBody = new GameObject("DeadBody");
        Assert.DoesNotContain("API scale", GameSession.LogOf(body.LateUpdate));
        Assert.Equal(1.485f, body.replacementDeadBody.transform.localScale.x, 3);
    }
}
