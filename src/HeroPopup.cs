/*
 * Hero screen popup showing level, an XP bar, attribute rows and one button per equipment slot.
 * OnConfigure builds the attribute list and slot buttons. OnOpen wires the buttons and starts a
 * per-frame tooltip loop, and OnClose unwires them and closes any tooltip. Tapping a slot opens an
 * items popup in front, hides this popup while it is shown, then refreshes. Tapping the army
 * button locks input and closes this popup once the army popup is visible.
 */
using Braveland.GameData;
using RalteNex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeroPopup
    : Popup
{
    public Transform attributesContainer;
    public TextMesh level, xp;
    public PPCroppedSprite xpFill;
    public HeroPopupSlot slotPrototype;
    public Transform[] slotContainers;
    public HeroItemsPopup itemsPopupPrototype;
    public ArmyPopup armyPopupPrototype;
    public Tooltip tooltipPrototype;
    public PPButtonBase okButton, armyButton;

    protected List<HeroPopupAttributeBase> _attrs;
    protected List<HeroPopupSlot> _slots;
    /// <summary>
    /// Set when the army popup is requested and not cleared here. Every tap handler checks it, so
    /// the hand-over cannot be started twice or interrupted by a close or a slot tap.
    /// </summary>
    protected bool _locked;
    protected Tooltip _tooltip;

    protected override void OnConfigure()
    {
        var player = Save.Current.Player;

        level.text = player.Level.ToString();

        _attrs = new List<HeroPopupAttributeBase>();
        // The attribute rows are the HeroPopupAttributeBase components found under
        // attributesContainer, in hierarchy order.
        attributesContainer.GetComponentsInChildren( _attrs );
        for( int i = 0; i < _attrs.Count; i++ )
            _attrs[i].Configure( this );

        Utilities.SetText( xp, string.Format( Localization.GetMessage( "Hero.XP" ),
            player.XP.ToString(), player.LevelTable[player.Level].XP.ToString() ) );

        // Level table entries are treated as XP thresholds. With level 3 at 300 and level 2 at
        // 100, the span is 200. A player with 250 XP then has a delta of 150, clamped to the range
        // 0 to span.
        var expForLevel = player.LevelTable[player.Level].XP - player.LevelTable[player.Level - 1].XP;
        var expDelta = Mathf.Max( 0, Mathf.Min( expForLevel,
            player.XP - player.LevelTable[player.Level - 1].XP ) );

        var r = xpFill.GetSpriteArea();
        // Crops the unearned share of the bar from the right. With a sprite 100 wide, span 200 and
        // delta 150, crop.right is floor(100 * 50 / 200) = 25.
        xpFill.crop.right = Mathf.FloorToInt( r.width * ( expForLevel - expDelta ) / expForLevel );
        xpFill.UpdateCrop();

        // Slot i is bound to player.ItemSlots[i], so there must not be more containers than player
        // slots. Each slot button is routed to OnSlotTap.
        _slots = new List<HeroPopupSlot>( slotContainers.Length );
        for( int i = 0; i < slotContainers.Length; i++ )
        {
            var c = slotContainers[i];
            var s = (HeroPopupSlot)Instantiate( slotPrototype,
                c.position, Quaternion.identity );
            s.transform.parent = c;
            s.Configure( player.ItemSlots[i], opacityController );
            s.GetComponent<PPButtonBase>().Tap = OnSlotTap;
            s.gameObject.SetActive( true );
            _slots.Add( s );
        }

        Refresh();
    }

    protected override void OnOpen()
    {
        okButton.Tap = OnCloseTap;
        armyButton.Tap = OnArmyTap;

        Save.Current.Player.NotifyHero = false;

        foreach( var s in _slots ) s.Activate();

        StartLogic();
    }

    /// <summary>
    /// Virtual hook for the popup's running logic. The coroutine is started by name so that OnClose
    /// can stop it by the same name.
    /// </summary>
    protected virtual void StartLogic()
    {
        StartCoroutine( "CheckTooltips" );
    }

    protected override void OnClose()
    {
        okButton.Tap = null;
        armyButton.Tap = null;

        StopCoroutine( "CheckTooltips" );
        if( _tooltip )
        {
            _tooltip.Close();
            _tooltip = null;
        }
    }

    private void OnArmyTap( PPButtonBase button )
    {
        if( _locked ) return;
        _locked = true;

        var popup = (ArmyPopup)Instantiate( armyPopupPrototype,
            transform.position, Quaternion.identity );
        // Moves this popup 5 units back along its local z, so the army popup placed at the old
        // position draws in front of it.
        transform.Translate( 0, 0, 5 );
        popup.gameObject.SetActive( true );
        StartCoroutine( WaitForArmy( popup ) );
    }

    private void OnCloseTap( PPButtonBase button )
    {
        if( _locked ) return;
        Close( button );
    }

    private void OnSlotTap( PPButtonBase button )
    {
        if( _locked ) return;

        var slot = button.GetComponent<HeroPopupSlot>();

        // The items popup is placed 5 units nearer on z than this popup, so it draws in front.
        var y = transform.position;
        y.z -= 5;
        var popup = (HeroItemsPopup)Instantiate( itemsPopupPrototype, y, Quaternion.identity );
        popup.slot = slot.slot;
        popup.gameObject.SetActive( true );

        StartCoroutine( WaitForItems( popup ) );
    }

    protected IEnumerator CheckTooltips()
    {
        while( true )
        {
            if( _tooltip )
            {
                // Any new press anywhere closes the open tooltip. This runs before the hint check,
                // so a tap on a hint can open a fresh tooltip in the same frame.
                var touches = touchLayer.Touches;
                for( int i = 0; i < touches.Count; i++ )
                    if( touches[i].State == PPTouchState.Pressed )
                    {
                        _tooltip.Close();
                        _tooltip = null;
                        break;
                    }
            }
            for( int i = 0; i < _attrs.Count; i++ )
            {
                // The first attribute whose hint button fired this frame wins. If that attribute
                // has no tooltip text, the loop moves on to the next attribute.
                if( _attrs[i].hintButton && _attrs[i].hintButton.fireAction )
                {
                    var message = _attrs[i].GetTooltip();
                    if( message == null ) continue;

                    if( _tooltip ) _tooltip.Close();

                    var pos = _attrs[i].icon.transform.position;
                    // The tooltip appears 20 units above the icon and 3 units nearer on z.
                    pos.z -= 3;
                    pos.y += 20;
                    _tooltip = (Tooltip)Instantiate( tooltipPrototype,
                        pos, Quaternion.identity );
                    _tooltip.text = message;
                    _tooltip.gameObject.SetActive( true );
                    break;
                }
            }

            yield return null;
        }
    }

    protected IEnumerator WaitForItems( HeroItemsPopup popup )
    {
        // Waits at least one frame, then until the items popup is visible, before fading this
        // popup out.
        do
        {
            yield return null;
        }
        while( !popup.isVisible );
        opacityController.opacity = 0;

        while( popup && !popup.isFinished ) yield return null;

        Refresh();
        opacityController.opacity = 1;
    }

    private IEnumerator WaitForArmy( ArmyPopup popup )
    {
        do
        {
            yield return null;
        }
        while( !popup.isVisible );
        // Closes without a button, and _locked stays set.
        Close( null );
    }

    protected virtual void Refresh()
    {
        foreach( var a in _attrs )
            a.Refresh();

        foreach( var s in _slots )
            s.Refresh();
    }
}
