using UnityEngine;

/// <summary>
/// Owner of a Carousel's data: the carousel hands it each node object to fill with the data at
/// the node's index.
/// </summary>
public interface ICarouselController
{
	void OnUpdateCarouselNode(int index, GameObject obj);
}
