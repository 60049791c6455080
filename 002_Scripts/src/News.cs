/*
 * Button that opens the parental gate page with NewsClick registered as its callback. Once the
 * gate is passed, the callback returns to the Start page, logs a News event with no parameters and
 * opens an external web page.
 */
using System.Collections.Generic;
using UnityEngine;

public class News : MyButton
{
    public News()
        : base(true) {}

    protected override void OnClickConcrete(MasterController controller)
    {
        controller.RegisterParentalGateCallback(NewsClick);
        controller.LoadPage(MasterController.PageEnum.ParentalGate);
    }

    static void NewsClick(MasterController controller)
    {
        controller.LoadPage(MasterController.PageEnum.Start);
        controller.FlurryLogEvent("News", new Dictionary<string, string>());
        Application.OpenURL("http://www.example-studio-games.example/");
    }
}
