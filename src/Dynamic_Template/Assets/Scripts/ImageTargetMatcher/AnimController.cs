/*
 * Keeps the last awakened instance in _instance and, given a model, plays its Animation if it has
 * one.
 */
using UnityEngine;

public class AnimController : MonoBehaviour
{
    public static AnimController _instance;

    private void Awake()
    {
        _instance = this;
    }

    public void ChangeModel(GameObject model)
    {
        Animation animation = model.GetComponent<Animation>();
        if (animation != null)
        {
            animation.Play();
        }
    }
}
