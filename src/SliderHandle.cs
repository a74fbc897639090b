/*
 * A Slider whose Value setter also hides the handle whenever the assigned value is not above
 * minValue.
 */
using UnityEngine;using UnityEngine.UI;using System.Collections;using System;using System.Collections.Generic;using UnityEngine.Events;using UnityEngine.SocialPlatforms;
 public class SliderHandle:Slider { public float Value { get{return value;} set{this.value=value;handleRect.gameObject.SetActive(value>minValue);} } }
