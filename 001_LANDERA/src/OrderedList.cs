/*
 * Keeps items of a List<T> sorted ascending by float priority, with each priority stored in the
 * parallel prioritys list at the same index. Add, RemoveOrderedAt, RemoveOrdered and ClearAll
 * change both lists together, while inherited List<T> methods change only the items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///  List<T> wrapper class
/// </summary>
public class OrderedList<T> : List<T> 
{
    /// <summary>
    /// 우선순위 값을 따로 받는 list
    /// </summary>
    private List<float> prioritys = new List<float>();

    public OrderedList()
    {
    }
    
    public void Add(float priority, T newData)
    {
        Int32 index = 0;
        bool isFindPos = false;

        // Finds the first priority strictly greater than the new one, so equal priorities keep
        // their insertion order: with [1,3,3], Add(3,x) goes to the end at index 3 and Add(2,y)
        // goes to index 1.
        for (int i = 0; i < this.prioritys.Count; i++)
        {
            if (this.prioritys[i] > priority)
            {
                index = i;
                isFindPos = true;
                break;
            }
        }
        
        // 조건에 맞는 곳에 넣어준다.
        if (isFindPos)
        {
            this.prioritys.Insert(index, priority);
            this.Insert(index, newData);
        }
        // 조건에 맞는 인덱스가 없을 시 리스트 가장 뒤에 추가만 
        else
        {
            this.prioritys.Add(priority);
            this.Add(newData);
        }
    }
    public float GetPriority(int index)
    {
        return this.prioritys[index];    
    }

    public T GetItemByPriority(float priority)
    {
        var index = 0;
        index = this.prioritys.FindIndex( (float obj) => {
            if (obj == priority){
                return true;
        }
            return false;
        });

        // Returns default(T) when no priority matches; the match uses exact float equality and
        // takes the first equal entry.
        if (index == -1)
        {
            return default(T);
        }

        return this[index];
    }
    public void RemoveOrderedAt(int index)
    {
        this.prioritys.RemoveAt(index);
        this.RemoveAt(index);
    }
    public void RemoveOrdered(T item)
    {
        Int32 index = this.FindIndex((T otherItem) => { return otherItem.Equals(item); });
        
        if (index != -1)
        {
            this.RemoveOrderedAt(index);
        }
    }
    public void ClearAll()
    {
        this.prioritys.Clear();
        this.Clear();
    }
}
