/*
 * A property attribute whose virtual FillItems adds no items here.
 */
using System.Collections.Generic;
using UnityEngine;

public class StringSelectAttribute : PropertyAttribute {

  public StringSelectAttribute() {
  }
  
  public virtual void FillItems(List<string> items) {
  }
}
