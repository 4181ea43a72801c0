/*
 * Defines selectable options and a slider that cycles through them. Option and Option<T> pair
 * display text with a value, but they compare and hash by Display alone, so two options with the
 * same text and different values are equal. Slider wraps its option list in a circular enumerator
 * positioned at the selected option, and reads its current option back from that enumerator.
 */
using reddit_for_blind.Interfaces;
using reddit_for_blind.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace reddit_for_blind.Models
{
    public class Slider : MenuItem, IEquatable<Slider>
    {
        public Slider(string sliderDisplayName, List<Option> sliderValues, Option selectedOption) : base(sliderDisplayName)
        {
            SliderDisplayName = sliderDisplayName;
            SliderValues = sliderValues.GetCircularEnumerator();
            // When Select returns false, the enumerator is advanced once with MoveNext rather than
            // left where it is.
            if (!SliderValues.Select(selectedOption))
            {
                SliderValues.MoveNext();
            }
        }

        public string SliderDisplayName { get; }
        public CircularEnumerator<Option> SliderValues { get; }
        /// <summary>
        /// Read live from the enumerator, so moving SliderValues changes SelectedOption with no
        /// other update.
        /// </summary>
        public Option SelectedOption => SliderValues.Current();

        public override bool Equals(object obj)
        {
            return Equals(obj as Slider);
        }

        public bool Equals(Slider other)
        {
            // Equality covers the name, the enumerator under its default comparer and the current
            // option. Because SelectedOption is also hashed, a slider's hash code can change as
            // its position moves, so it should not be moved while it is held as a hash key.
            return other != null &&
                   SliderDisplayName == other.SliderDisplayName &&
                   EqualityComparer<CircularEnumerator<Option>>.Default.Equals(SliderValues, other.SliderValues) &&
                   EqualityComparer<Option>.Default.Equals(SelectedOption, other.SelectedOption);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(SliderDisplayName, SliderValues, SelectedOption);
        }

        public static bool operator ==(Slider left, Slider right)
        {
            return EqualityComparer<Slider>.Default.Equals(left, right);
        }

        public static bool operator !=(Slider left, Slider right)
        {
            return !(left == right);
        }
    }

    public class Option : IOption, IEquatable<Option>
    {
        public Option(string display, object value)
        {
            Display = display;
            Value = value;
        }

        public string Display { get; }
        public object Value { get; }

        public override bool Equals(object obj)
        {
            return Equals(obj as Option);
        }

        public bool Equals(Option other)
        {
            // Value is ignored, so Option("A", 1) equals Option("A", 2).
            return other != null &&
                   Display == other.Display;
        }

        public override int GetHashCode()
        {
            // Hashes Display only, to stay consistent with Equals.
            return System.HashCode.Combine(Display);
        }

        public static bool operator ==(Option left, Option right)
        {
            return EqualityComparer<Option>.Default.Equals(left, right);
        }

        public static bool operator !=(Option left, Option right)
        {
            return !(left == right);
        }
    }

    public class Option<T> : IOption<T>, IEquatable<Option<T>>
    {
        public Option(string display, T value)
        {
            Display = display;
            Value = value;
        }

        public string Display { get; }

        public T Value { get; }

        public override bool Equals(object obj)
        {
            return Equals(obj as Option<T>);
        }

        public bool Equals(Option<T> other)
        {
            // Uses the same rule as the non-generic type: the value of type T never affects
            // equality or hashing.
            return other != null &&
                   Display == other.Display;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Display);
        }

        public static bool operator ==(Option<T> left, Option<T> right)
        {
            return EqualityComparer<Option<T>>.Default.Equals(left, right);
        }

        public static bool operator !=(Option<T> left, Option<T> right)
        {
            return !(left == right);
        }
    }
}
