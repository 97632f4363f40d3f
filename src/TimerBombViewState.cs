/*
 * Shows a timer bomb: the plain gem is hidden, and a TimerBomb prefab loaded from Resources is
 * attached with an icon for the gem's color and a label showing the turns left. updateTimer
 * refreshes the label from gem.turnsTillExplosion, and Cleanup destroys the instance.
 */
using UnityEngine;

public class TimerBombViewState : BaseGemViewState
{
	private GameObject timerBomb;
	private UILabel timer;
	
	public TimerBombViewState()
	{
	}
	
	public override void Load(GemData gem, GemView view)
	{	
		base.Load(gem, view);
		if (gem.cell != null && gem.cell.hasFetter )
        {
            view.transform.localPosition = new Vector3(
                    view.transform.localPosition.x,
                    view.transform.localPosition.y,
                    -1);
                 }


        view.transform.Find("gem").gameObject.SetActive(false);
		timerBomb =  (GameObject) GameObject.Instantiate(
							Resources.Load("Gems/TimerBomb") as GameObject);
		// GemView finds and destroys the child by this name before blows, transformations, reloads
		// and cleanup.
		timerBomb.name = "timer_bomb";
        // The texture path is Gems/timer_bomb_0 plus the color id, e.g. id 3 gives
        // Gems/timer_bomb_03; the sprite uses a 60×60 rect with a centered pivot.
        timerBomb.transform.Find("TimerBombIcon").GetComponent<SpriteRenderer>().sprite = Sprite.Create( Resources.Load("Gems/timer_bomb_0"+gem.color.id) as Texture2D, new Rect(0,0,60,60), new Vector2(0.5f,0.5f));
		timerBomb.transform.parent = view.transform;
		timerBomb.transform.localPosition = new Vector3(0, 0);
		timer = timerBomb.transform.Find("timerBomb Panel").GetChild(0).GetComponent<UILabel>();
		timer.gameObject.transform.localPosition = new Vector3(0,0,1);
		timer.text = gem.turnsTillExplosion.ToString();
	}
	
	public override void ShowHint()
	{
		base.ShowHint();
	}

    public void updateTimer()
    {
        timer.text= gem.turnsTillExplosion.ToString();
    }

    public override void Blow()
    {
        base.Blow();
        
        base.Cleanup();
    }
	
	public override void Cleanup()
	{
		base.Cleanup();
        GameObject.Destroy(timerBomb);
        
	}
}
