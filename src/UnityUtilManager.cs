/*
 * Data shapes for a list of image URLs, plus an empty MonoBehaviour.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class SearchResultList
{
	public	string	imgurl;
}

public class JsonObj
{
	public List <SearchResultList>searchResultList;
}
public class UnityUtilManager : MonoBehaviour {

}
