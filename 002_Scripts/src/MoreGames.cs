/*
 * Button that sends the player through the parental gate page before leaving the game. The click
 * registers MoreGamesClick as the gate callback and opens the gate. Once the gate is passed, the
 * callback returns to the Start page, logs a MoreGames event with no parameters and opens an
 * external link.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoreGames : MyButton
{
    public MoreGames()
        : base(true)
    {
    }

    protected override void OnClickConcrete(MasterController controller)
    {
        controller.RegisterParentalGateCallback(MoreGamesClick);
        controller.LoadPage(MasterController.PageEnum.ParentalGate);
    }

    static void MoreGamesClick(MasterController controller)
    {
        controller.LoadPage(MasterController.PageEnum.Start);
        controller.FlurryLogEvent("MoreGames", new Dictionary<string, string>());
        Application.OpenURL("market://search?q=pub:Example+Studio");
    }
}
