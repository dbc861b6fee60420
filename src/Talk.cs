/*
 * Harmony patches on the dialog controller rebuild the player's choice box each time a set of
 * choices appears. When an NPC offers labelled service options, those buttons move into a
 * fixed-width column anchored to the box's right edge, and the box widens. The leave option is
 * pushed to the bottom under a thin line. Size then gives the remaining options wrapped widths and
 * pads a spacer so the leave row sits below the column. Picked_Prefix records whether the chosen
 * option was a non-leave action, and Line_Prefix and Line_Postfix use that to shorten or restore
 * the subtitle pacing.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using LorbeRa.Common;
using PerfectRandom.Sulfur.Core;
namespace LorbeRa.BetterUI;

internal static class Talk
{
    /// <summary>
    /// Col is the action column's width. Wide and Normal are the choice box widths with and without
    /// that column.
    /// </summary>
    const float Col=400, Line=2, Wide=1060, Normal=900;
    /// <summary>
    /// -1 means not yet captured. The layout's own padding is read once and written back on every
    /// rebuild, so repeated menus never stack changes.
    /// </summary>
    static int padRight=-1, padBottom=-1;
    /// <summary>
    /// finalDelay and skipOnInput keep the game's original values, captured on the first subtitle
    /// line. instant chooses between those values and the fast ones.
    /// </summary>
    static bool instant=true; static float finalDelay=-1f; static bool skipOnInput;
    static AccessTools.FieldRef<DialogController,System.Collections.Generic.List<Button>> buttons;
    static DialogController owner;
    /// <summary>
    /// column and divider persist while their parent box stays the same. sep and spacer are
    /// destroyed and recreated for each new set of choices.
    /// </summary>
    internal static RectTransform column, divider, sep, current, spacer, questItems; static Button leaveBtn;
    /// <summary>
    /// Holds the first parent node seen after a dialogue starts, so a later return to that menu is
    /// recognised as the NPC's main menu.
    /// </summary>
    static object hub;

    /// <summary>
    /// If the button list field cannot be resolved, nothing is patched, so no other patch here ever
    /// runs without it.
    /// </summary>
    internal static void Apply()
    {
        try { buttons=AccessTools.FieldRefAccess<DialogController,System.Collections.Generic.List<Button>>("playerDialogButtons"); }
        catch(System.Exception e){ ModPlugin.WarnOnce("Talk disabled",e); return; }
        ModPlugin.Patch(typeof(Talk),typeof(DialogController),"OnMultipleChoiceRequest",postfix:"Choice_Postfix");
        ModPlugin.Patch(typeof(Talk),typeof(DialogController),"OnDialogueStarted",postfix:"Started_Postfix");
        ModPlugin.Patch(typeof(Talk),typeof(DialogController),"SelectOption",prefix:"Picked_Prefix");
        ModPlugin.Patch(typeof(Talk),typeof(DialogController),"OnSubtitlesRequest",prefix:"Line_Prefix",postfix:"Line_Postfix");
    }

    /// <summary>
    /// Reads a private instance field through reflection. A missing field throws, and each caller's
    /// try block catches that.
    /// </summary>
    static T F<T>(object o,string name)=>(T)AccessTools.Field(o.GetType(),name).GetValue(o);
    /// <summary>
    /// Returns the kind of the first icon entry whose icon object is active. Returns null when the
    /// option has no icon array or shows no icon.
    /// </summary>
    static DialogController.IconType? IconOf(DialogOption o)
    {
        var ico=AccessTools.Field(typeof(DialogOption),"selectionIcons").GetValue(o) as System.Array; if(ico==null)return null;
        foreach(var v in ico){var go=AccessTools.Field(v.GetType(),"iconObject").GetValue(v) as GameObject; if(go!=null&&go.activeSelf)return (DialogController.IconType)AccessTools.Field(v.GetType(),"iconType").GetValue(v);}
        return null;
    }
    /// <summary>
    /// Only kinds with a label are moved into the column. A null label leaves the option where the
    /// game put it.
    /// </summary>
    static string Label(DialogController.IconType t)=>t switch
    {DialogController.IconType.Cook=>"Cook",DialogController.IconType.Enchant=>"Enchant",DialogController.IconType.Repair=>"Repair",DialogController.IconType.Sacrifice=>"Sacrifice weapon",
     DialogController.IconType.Quest=>"Quest",DialogController.IconType.Reset=>"Reset",DialogController.IconType.New=>"New stock",DialogController.IconType.CustomAction=>"Charge amulet",
     DialogController.IconType.Custom=>"Trade",_=>null};
    static bool IsLeave(DialogController.IconType? t)=>t==DialogController.IconType.Cancel||t==DialogController.IconType.PlayerIntentToLeave;

    /// <summary>
    /// Resets per dialogue, so the first menu becomes the hub and the opening lines run at the fast
    /// pace.
    /// </summary>
    static void Started_Postfix(){hub=null;instant=true;}

    /// <summary>
    /// Finds the button mapped to the chosen index. Pacing becomes fast only if that button shows
    /// an icon that is not a leave icon.
    /// </summary>
    static void Picked_Prefix(DialogController __instance,int index)
    {
        try
        {
            var cached=F<System.Collections.Generic.Dictionary<Button,int>>(__instance,"cachedButtons");
            // Cleared before the lookup, so a null map or an unmatched index leaves the next lines
            // at normal pace.
            instant=false;
            if(cached==null)return;
            foreach(var kv in cached)
                if(kv.Value==index&&kv.Key!=null)
                {var o=kv.Key.GetComponent<DialogOption>(); var t=o?IconOf(o):null; instant=t.HasValue&&!IsLeave(t);}
        }
        catch(System.Exception e){ModPlugin.WarnOnce("Talk pick",e);}
    }

    static void Line_Prefix(DialogController __instance)
    {
        try
        {
            var d=__instance.subtitleDelays;
            // Captured only once, so later fast lines never overwrite the originals. Each
            // non-instant line restores them.
            if(finalDelay<0){finalDelay=d.finalDelay;skipOnInput=__instance.skipOnInput;}
            __instance.skipOnInput=instant||skipOnInput;
            d.finalDelay=instant?0.15f:finalDelay;
        }
        catch(System.Exception e){ModPlugin.WarnOnce("Talk line",e);}
    }
    static void Line_Postfix(DialogController __instance)
    {
        // Only lines that follow an action get the controller's navigationSkippedThisFrame flag
        // set after they start.
        if(!instant)return;
        try{AccessTools.Field(typeof(DialogController),"navigationSkippedThisFrame").SetValue(__instance,true);}
        catch(System.Exception e){ModPlugin.WarnOnce("Talk line",e);}
    }

    static void Choice_Postfix(DialogController __instance,object[] __args)
    {
        try
        {
            object node=null;
            var rn=__args!=null&&__args.Length>0?__args[0]:null;
            // The node reference is read as a field if one exists, otherwise as a property.
            if(rn!=null){var f=AccessTools.Field(rn.GetType(),"parentNode");node=f!=null?f.GetValue(rn):AccessTools.Property(rn.GetType(),"parentNode")?.GetValue(rn);}
            if(hub==null&&node!=null)hub=node;
            var kinds=new System.Collections.Generic.HashSet<DialogController.IconType>();
            foreach(var b in buttons(__instance))
            {var o=b!=null?b.GetComponent<DialogOption>():null; var t=o?IconOf(o):null; if(t.HasValue&&Label(t.Value)!=null)kinds.Add(t.Value);}
            var spk=__instance.CurrentSpeakable;
            // Options are moved only for an NPC speaker, and only on the hub menu or on a menu
            // with at least two distinct labelled kinds. For example, a follow-up menu whose only
            // labelled option is Quest keeps its layout.
            var isNpc=spk!=null&&spk.unit is PerfectRandom.Sulfur.Core.Units.Npc&&(node!=null&&node==hub||kinds.Count>=2);
            owner=__instance;
            var playerDialog=F<GameObject>(__instance,"playerDialog");
            var characterDialog=F<GameObject>(__instance,"characterDialog");
            if(playerDialog==null)return; var box=(RectTransform)playerDialog.transform;
            var layout=playerDialog.GetComponent<VerticalLayoutGroup>();
            if(padRight<0&&layout!=null)padRight=layout.padding.right;
            // Built again when the game swaps the choice box, because the old column and divider
            // belong to the previous parent.
            if(column==null||column.parent!=box)Build(box);
            Kit.Clear(column);
            // Removing the previous separator and spacer keeps exactly one of each per menu.
            if(sep!=null)Object.Destroy(sep.gameObject); if(spacer!=null)Object.Destroy(spacer.gameObject);
            // Cleared so Size never sizes a strip left over from an earlier quest card.
            questItems=null;
            if(padBottom<0&&layout!=null)padBottom=layout.padding.bottom;
            if(layout!=null)layout.padding.bottom=padBottom;
            var picked=new System.Collections.Generic.List<(Button b,DialogController.IconType kind)>();
            Button leave=null;
            foreach(var b in buttons(__instance))
            {
                if(!b) continue;
                var o=b.GetComponent<DialogOption>(); var t=o?IconOf(o):null;
                // Leave options are found even for non-NPC speakers, so they are still set apart.
                // If several exist, the last one wins.
                if(IsLeave(t)){leave=b;continue;}
                if(!isNpc||!t.HasValue||Label(t.Value)==null)continue;
                picked.Add((b,t.Value));
            }
            // Quest comes first, then Trade, then the rest. List.Sort is not stable, so options of
            // equal rank may swap order.
            picked.Sort((x,y)=>Order(x.kind).CompareTo(Order(y.kind)));
            foreach(var it in picked){
                if(it.kind==DialogController.IconType.Quest) Quest(it.b); else Move(it.b,Label(it.kind),column);}
            leaveBtn=leave;
            // A zero-height row, hidden until Size decides the left side is shorter than the
            // column.
            spacer=Kit.Rect("BetterUI_Spacer",box);
            var spl=spacer.gameObject.AddComponent<LayoutElement>(); spl.minHeight=spl.preferredHeight=0f;
            spacer.gameObject.SetActive(false);
            if(leave!=null)
            {
                // Spacer and leave button both go last, so the spacer sits directly above the
                // leave row.
                spacer.SetAsLastSibling();
                leave.transform.SetAsLastSibling();
                var line=Kit.Box(leave.transform,"BetterUI_LeaveLine",new Color(Kit.Gold.r,Kit.Gold.g,Kit.Gold.b,.3f),false);
                line.gameObject.AddComponent<LayoutElement>().ignoreLayout=true;
                // The separator is a child of the leave button and ignores layout. It spans the
                // button's top edge inset 24 from each side, and is 2 units tall, lying 2 to 4
                // units above that edge.
                sep=line.rectTransform; sep.anchorMin=new Vector2(0,1); sep.anchorMax=Vector2.one; sep.pivot=new Vector2(.5f,.5f);
                sep.offsetMin=new Vector2(24,2); sep.offsetMax=new Vector2(-24,4);
            }
            else spacer.SetAsLastSibling();
            var any=picked.Count>0;
            column.gameObject.SetActive(any); divider.gameObject.SetActive(any);
            // The character's dialog box gets the same width, so both boxes stay aligned.
            float size=any?Wide:Normal;
            box.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,size);
            if(characterDialog!=null)((RectTransform)characterDialog.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,size);
            if(layout!=null)layout.padding.right=padRight;
            // The column is rebuilt now so Size reads its real height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(column);
            current=box;
            if(box.GetComponent<TalkWatcher>()==null)box.gameObject.AddComponent<TalkWatcher>();
            Size();
        }
        catch(System.Exception e){ModPlugin.WarnOnce("Talk",e);}
    }

    /// <summary>
    /// Shapes the left-hand options to the width left beside the column and tops them up with the
    /// spacer so the leave row clears the column. It changes values only when they differ by more
    /// than half a unit, which keeps repeated calls from marking layouts dirty forever.
    /// </summary>
    internal static void Size()
    {
        if(current==null)return;
        var box=current;
        var layout=box.GetComponent<VerticalLayoutGroup>();
        // Requires a prior Choice_Postfix that captured padding, since the spacer and divider
        // maths use it.
        if(layout==null||padBottom<0)return;
        bool multi=column!=null&&column.gameObject.activeSelf;
        // Force-expand is turned off so the preferred widths set below are honoured.
        if(layout.childForceExpandWidth){layout.childForceExpandWidth=false;LayoutRebuilder.MarkLayoutForRebuild(box);}
        // 402 covers the column's 400 plus the 2-unit divider. A 1060-wide box leaves 658 for
        // options, and the leave row keeps the full 1060.
        float viewW=box.rect.width, w=viewW-(multi?Col+Line:0f), natural=0f,h1=0f; int rows=0;
        foreach(Transform c in box)
        {
            if(!c.gameObject.activeSelf) continue;
            var le=c.GetComponent<LayoutElement>();
            if(le!=null&&le.ignoreLayout) continue;
            if(spacer!=null&&c==spacer.transform) continue;
            var r=(RectTransform)c;
            bool isLeave=leaveBtn!=null&&c==leaveBtn.transform;
            if(c.GetComponent<DialogOption>()!=null)
            {
                float bubble=isLeave?viewW:w;
                var hl=c.GetComponent<HorizontalLayoutGroup>();
                if(hl!=null&&(hl.childAlignment!=TextAnchor.MiddleLeft||hl.childForceExpandWidth))
                    {hl.childAlignment=TextAnchor.MiddleLeft;hl.childForceExpandWidth=false;}
                var fit=c.GetComponent<ContentSizeFitter>();
                if(fit!=null&&fit.horizontalFit!=ContentSizeFitter.FitMode.Unconstrained)fit.horizontalFit=ContentSizeFitter.FitMode.Unconstrained;
                var le2=c.GetComponent<LayoutElement>()??c.gameObject.AddComponent<LayoutElement>();
                if(le2.preferredWidth!=bubble||le2.layoutPriority!=5)
                    {le2.minWidth=0; le2.preferredWidth=bubble; le2.flexibleWidth=0; le2.layoutPriority=5; LayoutRebuilder.MarkLayoutForRebuild(box);}
                if(Mathf.Abs(r.rect.width-bubble)>.5f)r.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,bubble);
                if(!isLeave)Wrap(c,w);
            }
            if(isLeave)continue;
            // The first counted row's height later sizes the quest item strip to match an option
            // row.
            if(h1<1f)h1=r.rect.height;
            natural+=r.rect.height; rows++;
        }
        // natural is the stacked height of the non-leave rows, including the gaps between them.
        if(rows>1)natural+=layout.spacing*(rows-1);
        if(questItems!=null&&h1>1f)
        {
            // For example, spacing 10 and a first row 72 tall give a strip of 82.
            var qrow=questItems.GetComponent<LayoutElement>(); float qsize=layout.spacing+h1;
            if(Mathf.Abs(qrow.preferredHeight-qsize)>.5f)
            {qrow.preferredHeight=qrow.minHeight=qsize; LayoutRebuilder.MarkLayoutForRebuild(column);}
        }
        // The spacer is needed only when the column is taller than the options beside it.
        bool show= multi && column.rect.height-layout.padding.top-natural > 0.5f;
        if(spacer!=null)
        {
            // One spacing is subtracted because the spacer adds a gap of its own. With a column of
            // 500, top padding 20, rows of 300 and spacing 10, the fill is 170.
            float fill=Mathf.Max(0,column.rect.height-layout.padding.top-natural-layout.spacing);
            var spacerLe=spacer.GetComponent<LayoutElement>();
            if(spacer.gameObject.activeSelf!=show){spacer.gameObject.SetActive(show);LayoutRebuilder.MarkLayoutForRebuild(box);}
            if(show&&(Mathf.Abs(spacerLe.preferredHeight-fill)>.5f||Mathf.Abs(spacer.rect.height-fill)>.5f))
                {spacerLe.preferredHeight=spacerLe.minHeight=fill; spacer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,fill); LayoutRebuilder.MarkLayoutForRebuild(box);}
        }
        // Without a leave row the divider stops 22 from the bottom. Otherwise it ends half a gap
        // above the leave row, for example 20 + 60 + 5 = 85.
        float bot= leaveBtn==null?22f:padBottom+((RectTransform)leaveBtn.transform).rect.height+layout.spacing/2;
        if(Mathf.Abs(divider.offsetMin.y-bot)>.5f)
            divider.offsetMin=new Vector2(-(Col+Line),bot);
    }

    /// <summary>
    /// The text is narrowed to the option width less fixed insets of 63 and 90, so 658 becomes 505,
    /// with word wrapping turned on.
    /// </summary>
    static void Wrap(Transform t,float inner)
    {
        var tm=t.GetComponentInChildren<TMPro.TextMeshProUGUI>(); if(tm==null)return;
        float wrap=inner-63-90;
        var f=tm.GetComponent<ContentSizeFitter>();
        if(f!=null&&f.horizontalFit!=ContentSizeFitter.FitMode.Unconstrained)f.horizontalFit=ContentSizeFitter.FitMode.Unconstrained; // the editor's Fit Content would undo a resize every pass
        if(!tm.enableWordWrapping)tm.enableWordWrapping=true;
        if(Mathf.Abs(tm.rectTransform.rect.width-wrap)>.5f)tm.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,wrap);
        var cle=tm.GetComponent<LayoutElement>()??tm.gameObject.AddComponent<LayoutElement>();
        if(cle.preferredWidth!=wrap){cle.preferredWidth=wrap;cle.minWidth=0;}
    }

    static int Order(DialogController.IconType t)=>t==DialogController.IconType.Quest?0:t==DialogController.IconType.Custom?1:5;

    /// <summary>
    /// The column is anchored top-right with width Col and sits outside the box's layout; its
    /// height comes from its content. The divider is a 2-wide line just left of it, inset 22 at the
    /// top and bottom.
    /// </summary>
    static void Build(RectTransform box)
    {
        column=Kit.Rect("BetterUI_Actions",box);
        var ignore=column.gameObject.AddComponent<LayoutElement>(); ignore.ignoreLayout=true;
        column.anchorMax=column.anchorMin=new Vector2(1,1); column.pivot=new Vector2(1,1);
        column.sizeDelta=new Vector2(Col,0); column.anchoredPosition=Vector2.zero;
        var vl=column.gameObject.AddComponent<VerticalLayoutGroup>();
        var src=box.GetComponent<VerticalLayoutGroup>();
        vl.spacing=src!=null?src.spacing:10f;
        // Matching the box's top padding lines the first action up with the first option on the
        // left.
        vl.padding=new RectOffset(0,0,src!=null?src.padding.top:0,0);
        vl.childControlHeight=true; vl.childControlWidth=true; vl.childForceExpandHeight=false; vl.childForceExpandWidth=true;
        column.gameObject.AddComponent<ContentSizeFitter>().verticalFit=ContentSizeFitter.FitMode.PreferredSize;

        var line=Kit.Box(box,"BetterUI_Divider",new Color(Kit.Gold.r,Kit.Gold.g,Kit.Gold.b,.4f),false);
        line.gameObject.AddComponent<LayoutElement>().ignoreLayout=true;
        divider=line.rectTransform;
        divider.anchorMin=new Vector2(1,0); divider.anchorMax=new Vector2(1,1); divider.pivot=new Vector2(1,.5f);
        divider.offsetMin=new Vector2(-(Col+Line),22); divider.offsetMax=new Vector2(-Col,-22);
    }

    /// <summary>
    /// Reparents the button without keeping its world position, gives it the column width and
    /// replaces its label.
    /// </summary>
    static void Move(Button b,string label,Transform parent)
    {
        var opt=b.GetComponent<DialogOption>();
        b.transform.SetParent(parent,false);
        Fit(b.gameObject);
        if(opt!=null)opt.SetDialogOption(label);
    }

    /// <summary>
    /// Builds a card holding the quest button plus a strip of item slots. If no current requirement
    /// is found, it falls back to a plain Quest button.
    /// </summary>
    static void Quest(Button b)
    {
        var want=Want();
        if(want==null){Move(b,"Quest",column);return;}
        var (item,needed,have,reward)=want.Value;
        bool ready=have>=needed;
        var row=Kit.Rect("BetterUI_Quest",column);
        Fit(row.gameObject);
        var stack=row.gameObject.AddComponent<VerticalLayoutGroup>();
        stack.childControlHeight=true; stack.childControlWidth=true; stack.childForceExpandHeight=false;
        stack.spacing=0; stack.padding=new RectOffset(0,0,0,0);
        // Clicking anywhere on the card does the same as clicking this line.
        var cardImage=row.gameObject.AddComponent<Image>(); cardImage.color=new Color(0,0,0,0);
        var cardBtn=row.gameObject.AddComponent<Button>(); cardBtn.transition=Selectable.Transition.None;
        // The invisible image gives the card a raycast target, and the card's click forwards to
        // the moved quest button.
        cardBtn.onClick.AddListener(()=>b.onClick.Invoke());
        Move(b,ready?"Turn in":"Quest",row);
        var mtext=b.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        if(ready&&mtext!=null)mtext.color=Color.white;

        // Stamp icon and reward amount are right-aligned inside the button and ignore its layout.
        var rewardRt=Kit.Rect("Reward",b.transform);
        rewardRt.gameObject.AddComponent<LayoutElement>().ignoreLayout=true;
        Kit.Place(rewardRt,new Vector2(1,.5f),new Vector2(-30,0),new Vector2(110,40),new Vector2(1,.5f));
        Kit.Place(Kit.Img(rewardRt,"Stamp",Kit.Sprite("Currency_Stamp"),Color.white).rectTransform,new Vector2(1,.5f),Vector2.zero,new Vector2(30,30),new Vector2(1,.5f));
        Kit.Place(Kit.Text(rewardRt,"N",reward.ToString(),"Fredoka-SemiBold SDF",24,Kit.Amber,
                     TMPro.TextAlignmentOptions.Right|TMPro.TextAlignmentOptions.Midline).rectTransform,
                 new Vector2(1,.5f),new Vector2(-38,0),new Vector2(70,40),new Vector2(1,.5f));

        var strip=Kit.Rect("Items",row);
        var stripLayout=strip.gameObject.AddComponent<HorizontalLayoutGroup>();
        stripLayout.spacing=8; stripLayout.childControlWidth=false; stripLayout.childControlHeight=false;
        stripLayout.childForceExpandWidth=false; stripLayout.childForceExpandHeight=false;
        stripLayout.padding=new RectOffset(63,0,10,0); stripLayout.childAlignment=TextAnchor.MiddleLeft;
        var sle=strip.gameObject.AddComponent<LayoutElement>(); sle.preferredHeight=sle.minHeight=82.7f;
        // Stored so Size can match the strip height to an option row.
        questItems=strip;
        // One slot per required item, clamped to between 1 and 6. With 3 needed and 1 held, the
        // first slot is bright and two are dim; with 10 needed, only 6 slots show.
        int shown=Mathf.Clamp(needed,1,6);
        for(int i=0;i<shown;i++)
        {
            bool got=i<have;
            var cell=Kit.Frame(strip,"Cell",got?Kit.Amber:new Color(Kit.Amber.r,Kit.Amber.g,Kit.Amber.b,.4f),1.6f,"BorderSlicedNarrow");
            cell.rectTransform.sizeDelta=new Vector2(44,44);
            var pane=Kit.Box(cell.transform,"Bg",got?new Color(Kit.Amber.r,Kit.Amber.g,Kit.Amber.b,.22f):new Color(0,0,0,.25f),false);
            Kit.Fill(pane.rectTransform,2); pane.transform.SetAsFirstSibling();
            Kit.Fill(Kit.Img(cell.transform,"Item",item!=null?item.artwork:null,got?Color.white:new Color(1,1,1,.35f)).rectTransform,5);
        }
    }

    static void Fit(GameObject go)
    {
        var le=go.GetComponent<LayoutElement>()??go.AddComponent<LayoutElement>();
        le.minWidth=0; le.preferredWidth=Col; le.flexibleWidth=0; le.layoutPriority=5;
    }

    /// <summary>
    /// Reads the first requirement of the speaking NPC's current quest, keyed by its unit asset
    /// name. It uses owner, so it needs Choice_Postfix to have run first. Held count comes from the
    /// backpack, and the reward is per-item stamps times quantity rounded, so 2.4 × 3 gives 7.
    /// </summary>
    static (PerfectRandom.Sulfur.Core.Items.ItemDefinition item,int needed,int have,int reward)? Want()
    {
        var npc=owner.CurrentSpeakable!=null?owner.CurrentSpeakable.unit:null;
        if(npc==null||npc.unitSO==null||SulfurSaveState.active==null)return null;
        var map=SulfurSaveState.active.QUESTGIVER_CURRENT_QUEST;
        PerfectRandom.Sulfur.Core.SerializableList<PerfectRandom.Sulfur.Core.Items.QuestRequirement> reqs;
        if(!map.TryGetValue(npc.unitSO.name,out reqs)||reqs==null||reqs.list==null||reqs.list.Count==0)return null;
        var q=reqs.list[0];
        var def=PerfectRandom.Sulfur.Core.AssetAccess.GetAsset(q.ItemId);
        var grid=PerfectRandom.Sulfur.Core.StaticInstance<PerfectRandom.Sulfur.Core.UI.UIManager>.Instance.InventoryUI.PlayerBackpackGrid;
        int have=grid!=null?grid.ItemCount(q.ItemId):0;
        int reward=Mathf.RoundToInt(q.stampRewardPerItem*q.quantity);
        return (def,q.quantity,have,reward);
    }
}
