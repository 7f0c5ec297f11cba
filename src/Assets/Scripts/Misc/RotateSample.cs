using UnityEngine;

/*
 * Use the Rotate functions to rotate the target over the time 
 * between two locations specified.  Uses are many, such as
 * simple object rotation or as a tool to help create intricate 
 * camera moves for cut scenes or camera animations.
 * */

public class RotateSample : MonoBehaviour
{

    /// <summary>
    /// Turns a quarter revolution around x and back forever, overshooting a little at each end,
    /// starting after 0.4 s.
    /// </summary>
    void Start()
    {

        //RotateBy
        iTween.RotateBy(gameObject, iTween.Hash("x", .25, "easeType", "easeInOutBack", "loopType", "pingPong",  "delay", .4));
    }

}
