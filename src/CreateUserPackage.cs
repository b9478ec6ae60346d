/*
 * Screen package that, after the base setup in Awake, binds the child buttons named "OK Button"
 * and "Cancel Button" to its OnOK and OnCancel handlers.
 */
using UnityEngine;
using UnityEngine.Events;
using UI;

public class CreateUserPackage : PackageBase
{
    private GameObject logoObj;

    // -------------------------------------------------

    public CreateUserPackage() 
        : base()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        AddBtnEventListener("OK Button", OnOK);
        AddBtnEventListener("Cancel Button", OnCancel);
    }

    protected override void Start()
    {
        base.Start();
    }

    private void OnOK()
    {
    }

    private void OnCancel()
    {
    }
}
