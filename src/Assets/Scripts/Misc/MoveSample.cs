using UnityEngine;

/*
 * Use the Move functions to translate the target over time between 
 * two locations specified.  Uses are many, such as simple object 
 * movement or as a tool to help create intricate camera moves for cut 
 * scence style camera animations.
 * */

public class MoveSample : MonoBehaviour
{

    /// <summary>
    /// Moves 2 units along x and back again forever, easing at both ends, starting after 0.1 s.
    /// </summary>
    void Start()
    {
        //MoveBy
        iTween.MoveBy(gameObject, iTween.Hash("x", 2, "easeType", "easeInOutExpo", "loopType", "pingPong", "delay", .1));
    }
}
