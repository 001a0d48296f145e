/*
 * Backs a check window's numbered fields with two string arrays: 299 ParamN properties read and
 * write _Param, and 29 ParamGraphN properties read and write _ParamGraph, each mapping the 1-based
 * number N to array slot N - 1. All access goes through GetParam/SetParam and
 * GetParamGraph/SetParamGraph, which ignore a write and return string.Empty when the array is
 * null, N is zero or N is past the end. SetParam also looks up the element named tbN, passes a
 * TextBox or TextBlock to proc.UpdateDataFrameworkElement, and raises NotifyPropertyChanged under
 * that name. SetParamProverka copies two StringCollections into the properties entry by entry, and
 * GetParamProverka copies the properties back into existing collection entries. Both arrays must
 * therefore be allocated with enough slots before either bulk method runs, or the values are
 * dropped on the way in and come back as empty strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using proc_func_const;

namespace common_sp
{
	public partial class WinProv
	{
		/// <summary>
		/// Compile-time constant of 300. Because it is const, its value is copied into every
		/// assembly that references it, so a change here takes effect in those callers only after
		/// they are rebuilt too.
		/// </summary>
		public const int MaxElementParam = 300;
		#region Переменные строки (добтоел)

		/// <summary>
		/// Строковая переменные
		/// </summary>
		public string[] _Param = null;
		/// <summary>
		/// Auto-property with its own hidden backing field, starting as null. It is a separate
		/// storage location from the _Param field, so GetParam, SetParam and every ParamN accessor
		/// read and write _Param, never this property.
		/// </summary>
		public string[] _Param123
		{
			get;
			set;

		}
		/// <summary>
		/// Параметр Param1 строка
		/// </summary>
		public virtual string Param1
		{
			// Param1 reads slot 0: GetParam subtracts one from the 1-based number, so it returns
			// _Param[0]. While _Param is still null the getter yields string.Empty instead of
			// throwing.
			get
			{
				return GetParam(1);
			}
			set
			{
				// Writes _Param[0] and then refreshes the element named tb1. An assignment made
				// while _Param is null is discarded by SetParam without refreshing anything, so
				// the value is lost rather than queued for later.
				SetParam(1, value);
			}
		}
		/// <summary>
		/// Параметр Param2 строка
		/// </summary>
		public virtual string Param2
		{
			get
			{
				// Maps to _Param[1]. With a one-slot array, GetParam tests 1 <= 1, which holds, so
				// this getter returns string.Empty even though _Param exists.
				return GetParam(2);
			}
			set
			{
				// SetParam(2, value) builds the control name tb2 from this same number. The
				// property name, the number passed here and the control suffix must stay in step
				// whenever properties are added or renumbered, or values land in the wrong slot
				// and refresh the wrong control.
				SetParam(2, value);
			}
		}
		/// <summary>
		/// Параметр Param3 строка
		/// </summary>
		public virtual string Param3
		{
			get
			{
				// Returns whatever _Param[2] holds. For an allocated array whose third slot was
				// never written this is null, not string.Empty, because a newly created string
				// array starts with null elements.
				return GetParam(3);
			}
			set
			{
				// A null value is accepted: SetParam stores it in _Param[2] as is and still
				// refreshes tb3, so a later read of Param3 returns null.
				SetParam(3, value);
			}
		}
		/// <summary>
		/// Параметр Param4 строка
		/// </summary>
		public virtual string Param4
		{
			get
			{
				// Virtual: a subclass may override Param4. SetParamProverka and GetParamProverka
				// go through this property rather than the array, so an override changes what the
				// bulk copies write and read for index 3.
				return GetParam(4);
			}
			set
			{
				// If the window has no element named tb4, FindName in SetParam yields null. The
				// array slot is still written and the notification for tb4 still fires; only the
				// control refresh is skipped.
				SetParam(4, value);
			}
		}
		/// <summary>
		/// Параметр Param5 строка
		/// </summary>
		public virtual string Param5
		{
			get
			{
				// Needs at least five slots: GetParam(5) checks Length <= 4, so a four-slot _Param
				// gives string.Empty here while a five-slot one returns _Param[4].
				return GetParam(5);
			}
			set
			{
				// The change notification raised by SetParam names the control, tb5, not this
				// property, Param5, so a listener for the property name does not receive it from
				// this setter.
				SetParam(5, value);
			}
		}
		/// <summary>
		/// Параметр Param6 строка
		/// </summary>
		public virtual string Param6
		{
			get
			{
				return GetParam(6);
			}
			set
			{
				// Writes index 5. When _Param has only five slots, SetParam(6) hits the Length <=
				// 5 test and returns before writing, refreshing or notifying.
				SetParam(6, value);
			}
		}
		/// <summary>
		/// Параметр Param7 строка
		/// </summary>
		public virtual string Param7
		{
			get
			{
				// Gives _Param[6]. GetParamProverka copies this value to collection index 6 when
				// that collection has at least seven entries.
				return GetParam(7);
			}
			set
			{
				SetParam(7, value);
			}
		}
		/// <summary>
		/// Параметр Param8 строка
		/// </summary>
		public virtual string Param8
		{
			get
			{
				return GetParam(8);
			}
			set
			{
				// SetParamProverka reaches this setter with collection element 7, so a collection
				// must hold eight or more strings before Param8 is assigned from it.
				SetParam(8, value);
			}
		}
		/// <summary>
		/// Параметр Param9 строка
		/// </summary>
		public virtual string Param9
		{
			get
			{
				// Reads slot 8. For an empty _Param (length 0) every getter, this one included,
				// returns string.Empty, because 0 <= N - 1 holds for any N of 1 or more.
				return GetParam(9);
			}
			set
			{
				SetParam(9, value);
			}
		}
		/// <summary>
		/// Параметр Param10 строка
		/// </summary>
		public virtual string Param10
		{
			get
			{
				// Two-digit numbers follow the same rule: GetParam(10) reads _Param[9], the tenth
				// slot.
				return GetParam(10);
			}
			set
			{
				// Refreshes the control named tb10; string.Format writes the number in decimal
				// without padding, so the control must be named tb10, not tb010.
				SetParam(10, value);
			}
		}

		/// <summary>
		/// Параметр Param11 строка
		/// </summary>
		public virtual string Param11
		{
			get
			{
				// First property past ten; reads _Param[10], so the array must have at least 11
				// slots for this to return stored data.
				return GetParam(11);
			}
			set
			{
				SetParam(11, value);
			}
		}

		/// <summary>
		/// Параметр Param12 строка
		/// </summary>
		public virtual string Param12
		{
			get
			{
				// Reads _Param[11]. GetParamProverka writes this into collection index 11, keeping
				// the collection order identical to the numbering of the properties.
				return GetParam(12);
			}
			set
			{
				SetParam(12, value);
			}
		}

		/// <summary>
		/// Параметр Param13 строка
		/// </summary>
		public virtual string Param13
		{
			get
			{
				return GetParam(13);
			}
			set
			{
				// Writes _Param[12] and refreshes tb13. Each setter call performs its own FindName
				// lookup, so filling all 299 properties costs 299 lookups and 299 notifications.
				SetParam(13, value);
			}
		}

		/// <summary>
		/// Параметр Param14 строка
		/// </summary>
		public virtual string Param14
		{
			get
			{
				// Returns the fourteenth slot, _Param[13], or string.Empty while fewer than 14
				// slots exist.
				return GetParam(14);
			}
			set
			{
				SetParam(14, value);
			}
		}
		/// <summary>
		/// Параметр Param15 строка
		/// </summary>
		public virtual string Param15
		{
			get
			{
				return GetParam(15);
			}
			set
			{
				// Stores into _Param[14]. A value set here survives only in the array and the
				// refreshed control; nothing in this class copies it to another store until
				// GetParamProverka is called.
				SetParam(15, value);
			}
		}
		/// <summary>
		/// Параметр Param16 строка
		/// </summary>
		public virtual string Param16
		{
			get
			{
				return GetParam(16);
			}
			set
			{
				SetParam(16, value);
			}
		}
		/// <summary>
		/// Параметр Param17 строка
		/// </summary>
		public virtual string Param17
		{
			get
			{
				// GetParam(17) compares Length with 16. An array of exactly 17 slots passes
				// because 17 <= 16 is false, and index 16 is returned.
				return GetParam(17);
			}
			set
			{
				SetParam(17, value);
			}
		}
		/// <summary>
		/// Параметр Param18 строка
		/// </summary>
		public virtual string Param18
		{
			get
			{
				return GetParam(18);
			}
			set
			{
				// Setting Param18 writes index 17, the slot that SetParamProverka fills from
				// collection element 17.
				SetParam(18, value);
			}
		}
		/// <summary>
		/// Параметр Param19 строка
		/// </summary>
		public virtual string Param19
		{
			get
			{
				return GetParam(19);
			}
			set
			{
				SetParam(19, value);
			}
		}

		/// <summary>
		/// Параметр Param20 строка
		/// </summary>
		public virtual string Param20
		{
			get
			{
				// Reads _Param[19]. In a SetParamProverka call with a 20-entry collection this is
				// the last property assigned.
				return GetParam(20);
			}
			set
			{
				SetParam(20, value);
			}
		}
		/// <summary>
		/// Параметр Param21 строка
		/// </summary>
		public virtual string Param21
		{
			get
			{
				return GetParam(21);
			}
			set
			{
				SetParam(21, value);
			}
		}
		/// <summary>
		/// Параметр Param22 строка
		/// </summary>
		public virtual string Param22
		{
			get
			{
				// Returns slot 21. Reads never change state: no control lookup or notification
				// happens on the getter side.
				return GetParam(22);
			}
			set
			{
				SetParam(22, value);
			}
		}
		/// <summary>
		/// Параметр Param23 строка
		/// </summary>
		public virtual string Param23
		{
			get
			{
				return GetParam(23);
			}
			set
			{
				SetParam(23, value);
			}
		}
		/// <summary>
		/// Параметр Param24 строка
		/// </summary>
		public virtual string Param24
		{
			get
			{
				return GetParam(24);
			}
			set
			{
				// Writes _Param[23] and refreshes tb24. If tb24 is some other element type,
				// neither branch in SetParam runs, but the notification still goes out.
				SetParam(24, value);
			}
		}
		/// <summary>
		/// Параметр Param25 строка
		/// </summary>
		public virtual string Param25
		{
			get
			{
				return GetParam(25);
			}
			set
			{
				SetParam(25, value);
			}
		}

		/// <summary>
		/// Параметр Param26 строка
		/// </summary>
		public virtual string Param26
		{
			get
			{
				// Maps to _Param[25]. The getter's bounds test stops a short array from throwing
				// IndexOutOfRangeException.
				return GetParam(26);
			}
			set
			{
				SetParam(26, value);
			}
		}

		/// <summary>
		/// Параметр Param27 строка
		/// </summary>
		public virtual string Param27
		{
			get
			{
				return GetParam(27);
			}
			set
			{
				SetParam(27, value);
			}
		}

		/// <summary>
		/// Параметр Param28 строка
		/// </summary>
		public virtual string Param28
		{
			get
			{
				// Reads slot 27; a subclass overriding this getter changes what GetParamProverka
				// copies to collection index 27.
				return GetParam(28);
			}
			set
			{
				SetParam(28, value);
			}
		}
		/// <summary>
		/// Параметр Param29 строка
		/// </summary>
		public virtual string Param29
		{
			get
			{
				return GetParam(29);
			}
			set
			{
				SetParam(29, value);
			}
		}
		/// <summary>
		/// Параметр Param30 строка
		/// </summary>
		public virtual string Param30
		{
			get
			{
				// Param30 maps to _Param[29]. An array sized 30 makes Param1 through Param30
				// readable, and every higher property returns string.Empty.
				return GetParam(30);
			}
			set
			{
				SetParam(30, value);
			}
		}
		/// <summary>
		/// Параметр Param31 строка
		/// </summary>
		public virtual string Param31
		{
			get
			{
				return GetParam(31);
			}
			set
			{
				SetParam(31, value);
			}
		}
		/// <summary>
		/// Параметр Param32 строка
		/// </summary>
		public virtual string Param32
		{
			get
			{
				return GetParam(32);
			}
			set
			{
				// Writes index 31 and refreshes tb32. A write to an array that is too short is
				// silent, so a caller cannot tell from the setter whether the value was kept.
				SetParam(32, value);
			}
		}
		/// <summary>
		/// Параметр Param33 строка
		/// </summary>
		public virtual string Param33
		{
			get
			{
				return GetParam(33);
			}
			set
			{
				SetParam(33, value);
			}
		}
		/// <summary>
		/// Параметр Param34 строка
		/// </summary>
		public virtual string Param34
		{
			get
			{
				return GetParam(34);
			}
			set
			{
				SetParam(34, value);
			}
		}
		/// <summary>
		/// Параметр Param35 строка
		/// </summary>
		public virtual string Param35
		{
			get
			{
				return GetParam(35);
			}
			set
			{
				SetParam(35, value);
			}
		}
		/// <summary>
		/// Параметр Param36 строка
		/// </summary>
		public virtual string Param36
		{
			get
			{
				// Reads _Param[35]; with _Param null this returns string.Empty, the same result as
				// for an allocated but too short array.
				return GetParam(36);
			}
			set
			{
				SetParam(36, value);
			}
		}
		/// <summary>
		/// Параметр Param37 строка
		/// </summary>
		public virtual string Param37
		{
			get
			{
				return GetParam(37);
			}
			set
			{
				SetParam(37, value);
			}
		}
		/// <summary>
		/// Параметр Param38 строка
		/// </summary>
		public virtual string Param38
		{
			get
			{
				return GetParam(38);
			}
			set
			{
				SetParam(38, value);
			}
		}
		/// <summary>
		/// Параметр Param39 строка
		/// </summary>
		public virtual string Param39
		{
			get
			{
				return GetParam(39);
			}
			set
			{
				SetParam(39, value);
			}
		}
		/// <summary>
		/// Параметр Param40 строка
		/// </summary>
		public virtual string Param40
		{
			get
			{
				// Returns slot 39. GetParamProverka copies it into collection index 39 only when
				// that collection holds at least 40 entries.
				return GetParam(40);
			}
			set
			{
				SetParam(40, value);
			}
		}
		/// <summary>
		/// Параметр Param41 строка
		/// </summary>
		public virtual string Param41
		{
			get
			{
				return GetParam(41);
			}
			set
			{
				SetParam(41, value);
			}
		}
		/// <summary>
		/// Параметр Param42 строка
		/// </summary>
		public virtual string Param42
		{
			get
			{
				return GetParam(42);
			}
			set
			{
				SetParam(42, value);
			}
		}
		/// <summary>
		/// Параметр Param43 строка
		/// </summary>
		public virtual string Param43
		{
			get
			{
				return GetParam(43);
			}
			set
			{
				SetParam(43, value);
			}
		}
		/// <summary>
		/// Параметр Param44 строка
		/// </summary>
		public virtual string Param44
		{
			get
			{
				return GetParam(44);
			}
			set
			{
				// Writes _Param[43] and then passes the control tb44 to
				// proc.UpdateDataFrameworkElement. The array is updated first, so the refresh and
				// the notification run after the new value is stored.
				SetParam(44, value);
			}
		}
		/// <summary>
		/// Параметр Param45 строка
		/// </summary>
		public virtual string Param45
		{
			get
			{
				return GetParam(45);
			}
			set
			{
				SetParam(45, value);
			}
		}
		/// <summary>
		/// Параметр Param46 строка
		/// </summary>
		public virtual string Param46
		{
			get
			{
				return GetParam(46);
			}
			set
			{
				SetParam(46, value);
			}
		}
		/// <summary>
		/// Параметр Param47 строка
		/// </summary>
		public virtual string Param47
		{
			get
			{
				return GetParam(47);
			}
			set
			{
				SetParam(47, value);
			}
		}
		/// <summary>
		/// Параметр Param48 строка
		/// </summary>
		public virtual string Param48
		{
			get
			{
				return GetParam(48);
			}
			set
			{
				SetParam(48, value);
			}
		}
		/// <summary>
		/// Параметр Param49 строка
		/// </summary>
		public virtual string Param49
		{
			get
			{
				return GetParam(49);
			}
			set
			{
				SetParam(49, value);
			}
		}
		/// <summary>
		/// Параметр Param50 строка
		/// </summary>
		public virtual string Param50
		{
			get
			{
				// Param50 reads _Param[49]. Given a 50-slot array, Param51 and every higher
				// property read as string.Empty.
				return GetParam(50);
			}
			set
			{
				// Writing Param50 when _Param holds 49 slots: SetParam checks 49 <= 49, returns,
				// and tb50 is not refreshed.
				SetParam(50, value);
			}
		}
		/// <summary>
		/// Параметр Param51 строка
		/// </summary>
		public virtual string Param51
		{
			get
			{
				return GetParam(51);
			}
			set
			{
				SetParam(51, value);
			}
		}
		/// <summary>
		/// Параметр Param52 строка
		/// </summary>
		public virtual string Param52
		{
			get
			{
				return GetParam(52);
			}
			set
			{
				SetParam(52, value);
			}
		}
		/// <summary>
		/// Параметр Param53 строка
		/// </summary>
		public virtual string Param53
		{
			get
			{
				return GetParam(53);
			}
			set
			{
				SetParam(53, value);
			}
		}
		/// <summary>
		/// Параметр Param54 строка
		/// </summary>
		public virtual string Param54
		{
			get
			{
				return GetParam(54);
			}
			set
			{
				SetParam(54, value);
			}
		}
		/// <summary>
		/// Параметр Param55 строка
		/// </summary>
		public virtual string Param55
		{
			get
			{
				return GetParam(55);
			}
			set
			{
				SetParam(55, value);
			}
		}
		/// <summary>
		/// Параметр Param56 строка
		/// </summary>
		public virtual string Param56
		{
			get
			{
				// Returns the value of index 55, possibly null if the array was allocated but that
				// slot never assigned.
				return GetParam(56);
			}
			set
			{
				SetParam(56, value);
			}
		}
		/// <summary>
		/// Параметр Param57 строка
		/// </summary>
		public virtual string Param57
		{
			get
			{
				return GetParam(57);
			}
			set
			{
				SetParam(57, value);
			}
		}
		/// <summary>
		/// Параметр Param58 строка
		/// </summary>
		public virtual string Param58
		{
			get
			{
				return GetParam(58);
			}
			set
			{
				SetParam(58, value);
			}
		}
		/// <summary>
		/// Параметр Param59 строка
		/// </summary>
		public virtual string Param59
		{
			get
			{
				return GetParam(59);
			}
			set
			{
				SetParam(59, value);
			}
		}

		/// <summary>
		/// Параметр Param60 строка
		/// </summary>
		public virtual string Param60
		{
			get
			{
				return GetParam(60);
			}
			set
			{
				// Refreshes the element named tb60 in this window's name scope, as found by
				// FindName.
				SetParam(60, value);
			}
		}
		/// <summary>
		/// Параметр Param61 строка
		/// </summary>
		public virtual string Param61
		{
			get
			{
				return GetParam(61);
			}
			set
			{
				SetParam(61, value);
			}
		}
		/// <summary>
		/// Параметр Param62 строка
		/// </summary>
		public virtual string Param62
		{
			get
			{
				return GetParam(62);
			}
			set
			{
				SetParam(62, value);
			}
		}

		/// <summary>
		/// Параметр Param63 строка
		/// </summary>
		public virtual string Param63
		{
			get
			{
				return GetParam(63);
			}
			set
			{
				SetParam(63, value);
			}
		}

		/// <summary>
		/// Параметр Param64 строка
		/// </summary>
		public virtual string Param64
		{
			get
			{
				// Reads _Param[63]; the mapping is plain subtraction, with no lookup table between
				// property numbers and slots.
				return GetParam(64);
			}
			set
			{
				SetParam(64, value);
			}
		}
		/// <summary>
		/// Параметр Param65 строка
		/// </summary>
		public virtual string Param65
		{
			get
			{
				return GetParam(65);
			}
			set
			{
				SetParam(65, value);
			}
		}
		/// <summary>
		/// Параметр Param66 строка
		/// </summary>
		public virtual string Param66
		{
			get
			{
				return GetParam(66);
			}
			set
			{
				SetParam(66, value);
			}
		}
		/// <summary>
		/// Параметр Param67 строка
		/// </summary>
		public virtual string Param67
		{
			get
			{
				return GetParam(67);
			}
			set
			{
				SetParam(67, value);
			}
		}
		/// <summary>
		/// Параметр Param68 строка
		/// </summary>
		public virtual string Param68
		{
			get
			{
				return GetParam(68);
			}
			set
			{
				SetParam(68, value);
			}
		}
		/// <summary>
		/// Параметр Param69 строка
		/// </summary>
		public virtual string Param69
		{
			get
			{
				return GetParam(69);
			}
			set
			{
				SetParam(69, value);
			}
		}
		/// <summary>
		/// Параметр Param70 строка
		/// </summary>
		public virtual string Param70
		{
			get
			{
				// Gives _Param[69]. SetParamProverka fills this slot from collection element 69
				// only when Count is at least 70.
				return GetParam(70);
			}


			set
			{
				// Stores into index 69, then tries tb70. Any other object sharing that name would
				// be neither TextBox nor TextBlock and would not be refreshed.
				SetParam(70, value);
			}
		}
		/// <summary>
		/// Параметр Param71 строка
		/// </summary>
		public virtual string Param71
		{
			get
			{
				return GetParam(71);
			}
			set
			{
				SetParam(71, value);
			}
		}


		/// <summary>
		/// Параметр Param72 строка
		/// </summary>
		public virtual string Param72
		{
			get
			{
				return GetParam(72);
			}
			set
			{
				SetParam(72, value);
			}
		}

		/// <summary>
		/// Параметр Param73 строка
		/// </summary>
		public virtual string Param73
		{
			get
			{
				return GetParam(73);
			}
			set
			{
				SetParam(73, value);
			}
		}
		/// <summary>
		/// Параметр Param74 строка
		/// </summary>
		public virtual string Param74
		{
			get
			{
				return GetParam(74);
			}
			set
			{
				SetParam(74, value);
			}
		}
		/// <summary>
		/// Параметр Param75 строка
		/// </summary>
		public virtual string Param75
		{
			get
			{
				return GetParam(75);
			}
			set
			{
				SetParam(75, value);
			}
		}
		/// <summary>
		/// Параметр Param76 строка
		/// </summary>
		public virtual string Param76
		{
			get
			{
				// Reads _Param[75]; reads are side-effect free, so calling a getter repeatedly is
				// harmless.
				return GetParam(76);
			}
			set
			{
				SetParam(76, value);
			}
		}
		/// <summary>
		/// Параметр Param77 строка
		/// </summary>
		public virtual string Param77
		{
			get
			{
				return GetParam(77);
			}
			set
			{
				SetParam(77, value);
			}
		}
		/// <summary>
		/// Параметр Param78 строка
		/// </summary>
		public virtual string Param78
		{
			get
			{
				return GetParam(78);
			}
			set
			{
				SetParam(78, value);
			}
		}
		/// <summary>
		/// Параметр Param79 строка
		/// </summary>
		public virtual string Param79
		{
			get
			{
				return GetParam(79);
			}
			set
			{
				SetParam(79, value);
			}
		}

		/// <summary>
		/// Параметр Param80 строка
		/// </summary>
		public virtual string Param80
		{
			get
			{
				// Param80 returns slot 79, the eightieth entry of the string array.
				return GetParam(80);
			}
			set
			{
				SetParam(80, value);
			}
		}
		/// <summary>
		/// Параметр Param81 строка
		/// </summary>
		public virtual string Param81
		{
			get
			{
				return GetParam(81);
			}
			set
			{
				SetParam(81, value);
			}
		}
		/// <summary>
		/// Параметр Param82 строка
		/// </summary>
		public virtual string Param82
		{
			get
			{
				return GetParam(82);
			}
			set
			{
				SetParam(82, value);
			}
		}

		/// <summary>
		/// Параметр Param83 строка
		/// </summary>
		public virtual string Param83
		{
			get
			{
				return GetParam(83);
			}
			set
			{
				SetParam(83, value);
			}
		}

		/// <summary>
		/// Параметр Param84 строка
		/// </summary>
		public virtual string Param84
		{
			get
			{
				return GetParam(84);
			}
			set
			{
				SetParam(84, value);
			}
		}
		/// <summary>
		/// Параметр Param85 строка
		/// </summary>
		public virtual string Param85
		{
			get
			{
				return GetParam(85);
			}
			set
			{
				SetParam(85, value);
			}
		}
		/// <summary>
		/// Параметр Param86 строка
		/// </summary>
		public virtual string Param86
		{
			get
			{
				return GetParam(86);
			}
			set
			{
				// Writes _Param[85] and raises the notification for tb86 once the bounds checks
				// have passed.
				SetParam(86, value);
			}
		}
		/// <summary>
		/// Параметр Param87 строка
		/// </summary>
		public virtual string Param87
		{
			get
			{
				return GetParam(87);
			}
			set
			{
				SetParam(87, value);
			}
		}
		/// <summary>
		/// Параметр Param88 строка
		/// </summary>
		public virtual string Param88
		{
			get
			{
				return GetParam(88);
			}
			set
			{
				SetParam(88, value);
			}
		}
		/// <summary>
		/// Параметр Param89 строка
		/// </summary>
		public virtual string Param89
		{
			get
			{
				return GetParam(89);
			}
			set
			{
				SetParam(89, value);
			}
		}
		/// <summary>
		/// Параметр Param90 строка
		/// </summary>
		public virtual string Param90
		{
			get
			{
				return GetParam(90);
			}
			set
			{
				SetParam(90, value);
			}
		}
		/// <summary>
		/// Параметр Param91 строка
		/// </summary>
		public virtual string Param91
		{
			get
			{
				return GetParam(91);
			}
			set
			{
				SetParam(91, value);
			}
		}
		/// <summary>
		/// Параметр Param92 строка
		/// </summary>
		public virtual string Param92
		{
			get
			{
				return GetParam(92);
			}
			set
			{
				SetParam(92, value);
			}
		}
		/// <summary>
		/// Параметр Param93 строка
		/// </summary>
		public virtual string Param93
		{
			get
			{
				// Returns _Param[92]. With a 93-slot array this is the highest readable property;
				// Param94 onward yield string.Empty.
				return GetParam(93);
			}
			set
			{
				SetParam(93, value);
			}
		}
		/// <summary>
		/// Параметр Param94 строка
		/// </summary>
		public virtual string Param94
		{
			get
			{
				return GetParam(94);
			}
			set
			{
				SetParam(94, value);
			}
		}
		/// <summary>
		/// Параметр Param95 строка
		/// </summary>
		public virtual string Param95
		{
			get
			{
				return GetParam(95);
			}
			set
			{
				SetParam(95, value);
			}
		}

		/// <summary>
		/// Параметр Param96 строка
		/// </summary>
		public virtual string Param96
		{
			get
			{
				return GetParam(96);
			}
			set
			{
				SetParam(96, value);
			}
		}
		/// <summary>
		/// Параметр Param97 строка
		/// </summary>
		public virtual string Param97
		{
			get
			{
				return GetParam(97);
			}
			set
			{
				SetParam(97, value);
			}
		}
		/// <summary>
		/// Параметр Param98 строка
		/// </summary>
		public virtual string Param98
		{
			get
			{
				return GetParam(98);
			}
			set
			{
				SetParam(98, value);
			}
		}
		/// <summary>
		/// Параметр Param99 строка
		/// </summary>
		public virtual string Param99
		{
			get
			{
				return GetParam(99);
			}
			set
			{
				SetParam(99, value);
			}
		}

		/// <summary>
		/// Параметр Param100 строка
		/// </summary>
		public virtual string Param100
		{
			get
			{
				// Param100 reads _Param[99]; three-digit numbers need nothing special, since
				// GetParam takes a uint.
				return GetParam(100);
			}
			set
			{
				// Writes index 99 and refreshes tb100. SetParamProverka calls this setter with
				// collection element 99 when Count exceeds 99.
				SetParam(100, value);
			}
		}

		/// <summary>
		/// Параметр Param101 строка
		/// </summary>
		public virtual string Param101
		{
			get
			{
				return GetParam(101);
			}
			set
			{
				SetParam(101, value);
			}
		}
		/// <summary>
		/// Параметр Param102 строка
		/// </summary>
		public virtual string Param102
		{
			get
			{
				return GetParam(102);
			}
			set
			{
				SetParam(102, value);
			}
		}
		/// <summary>
		/// Параметр Param103 строка
		/// </summary>
		public virtual string Param103
		{
			get
			{
				return GetParam(103);
			}
			set
			{
				SetParam(103, value);
			}
		}
		/// <summary>
		/// Параметр Param104 строка
		/// </summary>
		public virtual string Param104
		{
			get
			{
				return GetParam(104);
			}
			set
			{
				SetParam(104, value);
			}
		}
		/// <summary>
		/// Параметр Param105 строка
		/// </summary>
		public virtual string Param105
		{
			get
			{
				return GetParam(105);
			}
			set
			{
				SetParam(105, value);
			}
		}
		/// <summary>
		/// Параметр Param106 строка
		/// </summary>
		public virtual string Param106
		{
			get
			{
				// Reads slot 104; the getter returns string.Empty when the array does not reach
				// that far.
				return GetParam(106);
			}
			set
			{
				SetParam(106, value);
			}
		}
		/// <summary>
		/// Параметр Param107 строка
		/// </summary>
		public virtual string Param107
		{
			get
			{
				return GetParam(107);
			}
			set
			{
				SetParam(107, value);
			}
		}
		/// <summary>
		/// Параметр Param108 строка
		/// </summary>
		public virtual string Param108
		{
			get
			{
				return GetParam(108);
			}
			set
			{
				SetParam(108, value);
			}
		}
		/// <summary>
		/// Параметр Param109 строка
		/// </summary>
		public virtual string Param109
		{
			get
			{
				return GetParam(109);
			}
			set
			{
				SetParam(109, value);
			}
		}
		/// <summary>
		/// Параметр Param110 строка
		/// </summary>
		public virtual string Param110
		{
			get
			{
				return GetParam(110);
			}
			set
			{
				SetParam(110, value);
			}
		}
		/// <summary>
		/// Параметр Param111 строка
		/// </summary>
		public virtual string Param111
		{
			get
			{
				return GetParam(111);
			}
			set
			{
				SetParam(111, value);
			}
		}
		/// <summary>
		/// Параметр Param112 строка
		/// </summary>
		public virtual string Param112
		{
			get
			{
				return GetParam(112);
			}
			// Stores into _Param[111] and refreshes tb112. A value written to an array that is too
			// short is discarded without an exception.
			set
			{
				SetParam(112, value);
			}
		}
		/// <summary>
		/// Параметр Param113 строка
		/// </summary>
		public virtual string Param113
		{
			get
			{
				return GetParam(113);
			}
			set
			{
				SetParam(113, value);
			}
		}

		/// <summary>
		/// Параметр Param114 строка
		/// </summary>
		public virtual string Param114
		{
			get
			{
				return GetParam(114);
			}
			set
			{
				SetParam(114, value);
			}
		}
		/// <summary>
		/// Параметр Param115 строка
		/// </summary>
		public virtual string Param115
		{
			get
			{
				return GetParam(115);
			}
			set
			{
				SetParam(115, value);
			}
		}
		/// <summary>
		/// Параметр Param116 строка
		/// </summary>
		public virtual string Param116
		{
			get
			{
				return GetParam(116);
			}
			set
			{
				SetParam(116, value);
			}
		}
		/// <summary>
		/// Параметр Param117 строка
		/// </summary>
		public virtual string Param117
		{
			get
			{
				return GetParam(117);
			}
			set
			{
				SetParam(117, value);
			}
		}
		/// <summary>
		/// Параметр Param118 строка
		/// </summary>
		public virtual string Param118
		{
			get
			{
				return GetParam(118);
			}
			set
			{
				SetParam(118, value);
			}
		}
		/// <summary>
		/// Параметр Param119 строка
		/// </summary>
		public virtual string Param119
		{
			get
			{
				return GetParam(119);
			}
			set
			{
				SetParam(119, value);
			}
		}

		/// <summary>
		/// Параметр Param120 строка
		/// </summary>
		public virtual string Param120
		{
			get
			{
				// Param120 maps to _Param[119]. GetParamProverka copies it to collection index
				// 119.
				return GetParam(120);
			}
			set
			{
				SetParam(120, value);
			}
		}
		/// <summary>
		/// Параметр Param121 строка
		/// </summary>
		public virtual string Param121
		{
			get
			{
				return GetParam(121);
			}
			set
			{
				SetParam(121, value);
			}
		}
		/// <summary>
		/// Параметр Param122 строка
		/// </summary>
		public virtual string Param122
		{
			get
			{
				return GetParam(122);
			}
			set
			{
				SetParam(122, value);
			}
		}
		/// <summary>
		/// Параметр Param123 строка
		/// </summary>
		public virtual string Param123
		{
			get
			{
				return GetParam(123);
			}
			set
			{
				SetParam(123, value);
			}
		}
		/// <summary>
		/// Параметр Param124 строка
		/// </summary>
		public virtual string Param124
		{
			get
			{
				return GetParam(124);
			}
			set
			{
				SetParam(124, value);
			}
		}
		/// <summary>
		/// Параметр Param125 строка
		/// </summary>
		public virtual string Param125
		{
			get
			{
				return GetParam(125);
			}
			set
			{
				SetParam(125, value);
			}
		}
		/// <summary>
		/// Параметр Param126 строка
		/// </summary>
		public virtual string Param126
		{
			get
			{
				return GetParam(126);
			}
			set
			{
				SetParam(126, value);
			}
		}
		/// <summary>
		/// Параметр Param127 строка
		/// </summary>
		public virtual string Param127
		{
			get
			{
				return GetParam(127);
			}
			set
			{
				SetParam(127, value);
			}
		}
		/// <summary>
		/// Параметр Param128 строка
		/// </summary>
		public virtual string Param128
		{
			get
			{
				// Reads index 127. Nothing here depends on the array size being a power of two;
				// only Length matters.
				return GetParam(128);
			}
			set
			{
				SetParam(128, value);
			}
		}
		/// <summary>
		/// Параметр Param129 строка
		/// </summary>
		public virtual string Param129
		{
			get
			{
				return GetParam(129);
			}
			set
			{
				SetParam(129, value);
			}
		}
		/// <summary>
		/// Параметр Param130 строка
		/// </summary>
		public virtual string Param130
		{
			get
			{
				return GetParam(130);
			}
			set
			{
				SetParam(130, value);
			}
		}
		/// <summary>
		/// Параметр Param131 строка
		/// </summary>
		public virtual string Param131
		{
			get
			{
				return GetParam(131);
			}
			set
			{
				SetParam(131, value);
			}
		}

		/// <summary>
		/// Параметр Param132 строка
		/// </summary>
		public virtual string Param132
		{
			get
			{
				return GetParam(132);
			}
			set
			{
				// Writes _Param[131] and notifies with the name tb132.
				SetParam(132, value);
			}
		}

		/// <summary>
		/// Параметр Param133 строка
		/// </summary>
		public virtual string Param133
		{
			get
			{
				return GetParam(133);
			}
			set
			{
				SetParam(133, value);
			}
		}

		/// <summary>
		/// Параметр Param134 строка
		/// </summary>
		public virtual string Param134
		{
			get
			{
				return GetParam(134);
			}
			set
			{
				SetParam(134, value);
			}
		}
		/// <summary>
		/// Параметр Param135 строка
		/// </summary>
		public virtual string Param135
		{
			get
			{
				return GetParam(135);
			}
			set
			{
				SetParam(135, value);
			}
		}
		/// <summary>
		/// Параметр Param136 строка
		/// </summary>
		public virtual string Param136
		{
			get
			{
				return GetParam(136);
			}
			set
			{
				SetParam(136, value);
			}
		}
		/// <summary>
		/// Параметр Param137 строка
		/// </summary>
		public virtual string Param137
		{
			get
			{
				return GetParam(137);
			}
			set
			{
				SetParam(137, value);
			}
		}
		/// <summary>
		/// Параметр Param138 строка
		/// </summary>
		public virtual string Param138
		{
			get
			{
				return GetParam(138);
			}
			set
			{
				SetParam(138, value);
			}
		}
		/// <summary>
		/// Параметр Param139 строка
		/// </summary>
		public virtual string Param139
		{
			get
			{
				return GetParam(139);
			}
			set
			{
				SetParam(139, value);
			}
		}
		/// <summary>
		/// Параметр Param140 строка
		/// </summary>
		public virtual string Param140
		{
			get
			{
				// Returns slot 139, or string.Empty while _Param has 139 or fewer elements.
				return GetParam(140);
			}
			set
			{
				SetParam(140, value);
			}
		}
		/// <summary>
		/// Параметр Param141 строка
		/// </summary>
		public virtual string Param141
		{
			get
			{
				return GetParam(141);
			}
			set
			{
				SetParam(141, value);
			}
		}
		/// <summary>
		/// Параметр Param142 строка
		/// </summary>
		public virtual string Param142
		{
			get
			{
				return GetParam(142);
			}
			set
			{
				SetParam(142, value);
			}
		}
		/// <summary>
		/// Параметр Param143 строка
		/// </summary>
		public virtual string Param143
		{
			get
			{
				return GetParam(143);
			}
			set
			{
				SetParam(143, value);
			}
		}
		/// <summary>
		/// Параметр Param144 строка
		/// </summary>
		public virtual string Param144
		{
			get
			{
				return GetParam(144);
			}
			set
			{
				SetParam(144, value);
			}
		}
		/// <summary>
		/// Параметр Param145 строка
		/// </summary>
		public virtual string Param145
		{
			get
			{
				return GetParam(145);
			}
			set
			{
				SetParam(145, value);
			}
		}
		/// <summary>
		/// Параметр Param146 строка
		/// </summary>
		public virtual string Param146
		{
			get
			{
				return GetParam(146);
			}
			set
			{
				SetParam(146, value);
			}
		}
		/// <summary>
		/// Параметр Param147 строка
		/// </summary>
		public virtual string Param147
		{
			get
			{
				return GetParam(147);
			}
			set
			{
				SetParam(147, value);
			}
		}

		/// <summary>
		/// Параметр Param148 строка
		/// </summary>
		public virtual string Param148
		{
			get
			{
				return GetParam(148);
			}
			set
			{
				SetParam(148, value);
			}
		}
		/// <summary>
		/// Параметр Param149 строка
		/// </summary>
		public virtual string Param149
		{
			get
			{
				return GetParam(149);
			}
			set
			{
				SetParam(149, value);
			}
		}
		/// <summary>
		/// Параметр Param150 строка
		/// </summary>
		public virtual string Param150
		{
			get
			{
				// Param150 reads _Param[149], the midpoint of the 299 properties.
				return GetParam(150);
			}
			set
			{
				SetParam(150, value);
			}
		}
		/// <summary>
		/// Параметр Param151 строка
		/// </summary>
		public virtual string Param151
		{
			get
			{
				return GetParam(151);
			}
			set
			{
				SetParam(151, value);
			}
		}
		/// <summary>
		/// Параметр Param152 строка
		/// </summary>
		public virtual string Param152
		{
			get
			{
				return GetParam(152);
			}
			set
			{
				SetParam(152, value);
			}
		}
		/// <summary>
		/// Параметр Param153 строка
		/// </summary>
		public virtual string Param153
		{
			get
			{
				return GetParam(153);
			}
			set
			{
				SetParam(153, value);
			}
		}

		/// <summary>
		/// Параметр Param154 строка
		/// </summary>
		public virtual string Param154
		{
			get
			{
				return GetParam(154);
			}
			set
			{
				SetParam(154, value);
			}
		}
		/// <summary>
		/// Параметр Param155 строка
		/// </summary>
		public virtual string Param155
		{
			get
			{
				return GetParam(155);
			}
			set
			{
				SetParam(155, value);
			}
		}

		/// <summary>
		/// Параметр Param156 строка
		/// </summary>
		public virtual string Param156
		{
			get
			{
				return GetParam(156);
			}
			set
			{
				// Writes index 155 and refreshes tb156. A subclass overriding this setter still
				// receives the call from SetParamProverka, which assigns through the property.
				SetParam(156, value);
			}
		}

		/// <summary>
		/// Параметр Param157 строка
		/// </summary>
		public virtual string Param157
		{
			get
			{
				return GetParam(157);
			}
			set
			{
				SetParam(157, value);
			}
		}
		/// <summary>
		/// Параметр Param158 строка
		/// </summary>
		public virtual string Param158
		{
			get
			{
				return GetParam(158);
			}
			set
			{
				SetParam(158, value);
			}
		}
		/// <summary>
		/// Параметр Param159 строка
		/// </summary>
		public virtual string Param159
		{
			get
			{
				return GetParam(159);
			}
			set
			{
				SetParam(159, value);
			}
		}
		/// <summary>
		/// Параметр Param160 строка
		/// </summary>
		public virtual string Param160
		{
			get
			{
				// Reads _Param[159]; an allocated slot that was never written gives null, which
				// GetParamProverka copies into the collection as is.
				return GetParam(160);
			}
			set
			{
				SetParam(160, value);
			}
		}
		/// <summary>
		/// Параметр Param161 строка
		/// </summary>
		public virtual string Param161
		{
			get
			{
				return GetParam(161);
			}
			set
			{
				SetParam(161, value);
			}
		}
		/// <summary>
		/// Параметр Param162 строка
		/// </summary>
		public virtual string Param162
		{
			get
			{
				return GetParam(162);
			}
			set
			{
				SetParam(162, value);
			}
		}
		/// <summary>
		/// Параметр Param163 строка
		/// </summary>
		public virtual string Param163
		{
			get
			{
				return GetParam(163);
			}
			set
			{
				SetParam(163, value);
			}
		}
		/// <summary>
		/// Параметр Param164 строка
		/// </summary>
		public virtual string Param164
		{
			get
			{
				return GetParam(164);
			}
			set
			{
				SetParam(164, value);
			}
		}
		/// <summary>
		/// Параметр Param165 строка
		/// </summary>
		public virtual string Param165
		{
			get
			{
				return GetParam(165);
			}
			set
			{
				SetParam(165, value);
			}
		}
		/// <summary>
		/// Параметр Param166 строка
		/// </summary>
		public virtual string Param166
		{
			get
			{
				return GetParam(166);
			}
			set
			{
				SetParam(166, value);
			}
		}
		/// <summary>
		/// Параметр Param167 строка
		/// </summary>
		public virtual string Param167
		{
			get
			{
				// Param167 returns slot 166.
				return GetParam(167);
			}


			set
			{
				// Writes _Param[166] and refreshes tb167; the bounds checks in SetParam run before
				// the write, so a short array is never indexed past its end.
				SetParam(167, value);
			}
		}
		/// <summary>
		/// Параметр Param168 строка
		/// </summary>
		public virtual string Param168
		{
			get
			{
				return GetParam(168);
			}
			set
			{
				SetParam(168, value);
			}
		}
		/// <summary>
		/// Параметр Param169 строка
		/// </summary>
		public virtual string Param169
		{
			get
			{
				return GetParam(169);
			}
			set
			{
				SetParam(169, value);
			}
		}
		/// <summary>
		/// Параметр Param170 строка
		/// </summary>
		public virtual string Param170
		{
			get
			{
				return GetParam(170);
			}
			set
			{
				SetParam(170, value);
			}
		}
		/// <summary>
		/// Параметр Param171 строка
		/// </summary>
		public virtual string Param171
		{
			get
			{
				return GetParam(171);
			}
			set
			{
				SetParam(171, value);
			}
		}
		/// <summary>
		/// Параметр Param172 строка
		/// </summary>
		public virtual string Param172
		{
			get
			{
				return GetParam(172);
			}
			set
			{
				SetParam(172, value);
			}
		}
		/// <summary>
		/// Параметр Param173 строка
		/// </summary>
		public virtual string Param173
		{
			get
			{
				return GetParam(173);
			}
			set
			{
				SetParam(173, value);
			}
		}
		/// <summary>
		/// Параметр Param174 строка
		/// </summary>
		public virtual string Param174
		{
			get
			{
				return GetParam(174);
			}
			set
			{
				SetParam(174, value);
			}
		}
		/// <summary>
		/// Параметр Param175 строка
		/// </summary>
		public virtual string Param175
		{
			get
			{
				return GetParam(175);
			}
			// Reads index 174. SetParamProverka writes this slot only from a collection with at
			// least 175 entries.
			set
			{
				SetParam(175, value);
			}
		}
		/// <summary>
		/// Параметр Param176 строка
		/// </summary>
		public virtual string Param176
		{
			get
			{
				return GetParam(176);
			}
			set
			{
				SetParam(176, value);
			}
		}
		/// <summary>
		/// Параметр Param177 строка
		/// </summary>
		public virtual string Param177
		{
			get
			{
				return GetParam(177);
			}
			set
			{
				SetParam(177, value);
			}
		}

		/// <summary>
		/// Параметр Param178 строка
		/// </summary>
		public virtual string Param178
		{
			get
			{
				return GetParam(178);
			}
			set
			{
				SetParam(178, value);
			}
		}

		/// <summary>
		/// Параметр Param179 строка
		/// </summary>
		public virtual string Param179
		{
			get
			{
				return GetParam(179);
			}
			set
			{
				SetParam(179, value);
			}
		}
		/// <summary>
		/// Параметр Param180 строка
		/// </summary>
		public virtual string Param180
		{
			get
			{
				return GetParam(180);
			}
			set
			{
				// Stores into _Param[179] and refreshes tb180.
				SetParam(180, value);
			}
		}
		/// <summary>
		/// Параметр Param181 строка
		/// </summary>
		public virtual string Param181
		{
			get
			{
				return GetParam(181);
			}
			set
			{
				SetParam(181, value);
			}
		}
		/// <summary>
		/// Параметр Param182 строка
		/// </summary>
		public virtual string Param182
		{
			get
			{
				return GetParam(182);
			}
			set
			{
				SetParam(182, value);
			}
		}
		/// <summary>
		/// Параметр Param183 строка
		/// </summary>
		public virtual string Param183
		{
			get
			{
				return GetParam(183);
			}
			set
			{
				SetParam(183, value);
			}
		}

		/// <summary>
		/// Параметр Param184 строка
		/// </summary>
		public virtual string Param184
		{
			get
			{
				return GetParam(184);
			}
			set
			{
				SetParam(184, value);
			}
		}
		/// <summary>
		/// Параметр Param185 строка
		/// </summary>
		public virtual string Param185
		{
			get
			{
				return GetParam(185);
			}
			set
			{
				SetParam(185, value);
			}
		}
		/// <summary>
		/// Параметр Param186 строка
		/// </summary>
		public virtual string Param186
		{
			get
			{
				return GetParam(186);
			}
			set
			{
				// Writes slot 185; with _Param null nothing at all happens, not even the
				// notification.
				SetParam(186, value);
			}
		}

		/// <summary>
		/// Параметр Param187 строка
		/// </summary>
		public virtual string Param187
		{
			get
			{
				return GetParam(187);
			}
			set
			{
				SetParam(187, value);
			}
		}
		/// <summary>
		/// Параметр Param188 строка
		/// </summary>
		public virtual string Param188
		{
			get
			{
				return GetParam(188);
			}
			set
			{
				SetParam(188, value);
			}
		}
		/// <summary>
		/// Параметр Param189 строка
		/// </summary>
		public virtual string Param189
		{
			get
			{
				return GetParam(189);
			}
			set
			{
				SetParam(189, value);
			}
		}
		/// <summary>
		/// Параметр Param190 строка
		/// </summary>
		public virtual string Param190
		{
			get
			{
				return GetParam(190);
			}
			set
			{
				SetParam(190, value);
			}
		}
		/// <summary>
		/// Параметр Param191 строка
		/// </summary>
		public virtual string Param191
		{
			get
			{
				return GetParam(191);
			}
			set
			{
				SetParam(191, value);
			}
		}
		/// <summary>
		/// Параметр Param192 строка
		/// </summary>
		public virtual string Param192
		{
			get
			{
				return GetParam(192);
			}
			set
			{
				SetParam(192, value);
			}
		}
		/// <summary>
		/// Параметр Param193 строка
		/// </summary>
		public virtual string Param193
		{
			get
			{
				return GetParam(193);
			}
			set
			{
				SetParam(193, value);
			}
		}
		/// <summary>
		/// Параметр Param194 строка
		/// </summary>
		public virtual string Param194
		{
			get
			{
				// Returns _Param[193], mirrored by GetParamProverka into collection index 193.
				return GetParam(194);
			}
			set
			{
				SetParam(194, value);
			}
		}
		/// <summary>
		/// Параметр Param195 строка
		/// </summary>
		public virtual string Param195
		{
			get
			{
				return GetParam(195);
			}
			set
			{
				SetParam(195, value);
			}
		}
		/// <summary>
		/// Параметр Param196 строка
		/// </summary>
		public virtual string Param196
		{
			get
			{
				return GetParam(196);
			}
			set
			{
				SetParam(196, value);
			}
		}
		/// <summary>
		/// Параметр Param197 строка
		/// </summary>
		public virtual string Param197
		{
			get
			{
				return GetParam(197);
			}
			set
			{
				SetParam(197, value);
			}
		}
		/// <summary>
		/// Параметр Param198 строка
		/// </summary>
		public virtual string Param198
		{
			get
			{
				return GetParam(198);
			}
			set
			{
				SetParam(198, value);
			}
		}

		/// <summary>
		/// Параметр Param199 строка
		/// </summary>
		public virtual string Param199
		{
			get
			{
				return GetParam(199);
			}
			set
			{
				SetParam(199, value);
			}
		}
		/// <summary>
		/// Параметр Param200 строка
		/// </summary>
		public virtual string Param200
		{
			get
			{
				// Param200 reads _Param[199]. A 200-slot array makes exactly Param1 to Param200
				// hold data.
				return GetParam(200);
			}
			set
			{
				// Writes index 199 and refreshes tb200; SetParamProverka reaches this with
				// collection element 199.
				SetParam(200, value);
			}
		}
		/// <summary>
		/// Параметр Param201 строка
		/// </summary>
		public virtual string Param201
		{
			get
			{
				return GetParam(201);
			}
			set
			{
				SetParam(201, value);
			}
		}
		/// <summary>
		/// Параметр Param202 строка
		/// </summary>
		public virtual string Param202
		{
			get
			{
				return GetParam(202);
			}
			set
			{
				SetParam(202, value);
			}
		}
		/// <summary>
		/// Параметр Param203 строка
		/// </summary>
		public virtual string Param203
		{
			get
			{
				return GetParam(203);
			}
			set
			{
				SetParam(203, value);
			}
		}
		/// <summary>
		/// Параметр Param204 строка
		/// </summary>
		public virtual string Param204
		{
			get
			{
				return GetParam(204);
			}
			set
			{
				SetParam(204, value);
			}
		}
		/// <summary>
		/// Параметр Param205 строка
		/// </summary>
		public virtual string Param205
		{
			get
			{
				return GetParam(205);
			}
			set
			{
				SetParam(205, value);
			}
		}
		/// <summary>
		/// Параметр Param206 строка
		/// </summary>
		public virtual string Param206
		{
			get
			{
				return GetParam(206);
			}
			set
			{
				SetParam(206, value);
			}
		}
		/// <summary>
		/// Параметр Param207 строка
		/// </summary>
		public virtual string Param207
		{
			get
			{
				return GetParam(207);
			}
			set
			{
				// Stores into slot 206 and notifies for tb207.
				SetParam(207, value);
			}
		}
		/// <summary>
		/// Параметр Param208 строка
		/// </summary>
		public virtual string Param208
		{
			get
			{
				return GetParam(208);
			}
			set
			{
				SetParam(208, value);
			}
		}
		/// <summary>
		/// Параметр Param209 строка
		/// </summary>
		public virtual string Param209
		{
			get
			{
				return GetParam(209);
			}
			set
			{
				SetParam(209, value);
			}
		}

		/// <summary>
		/// Параметр Param210 строка
		/// </summary>
		public virtual string Param210
		{
			get
			{
				return GetParam(210);
			}
			set
			{
				SetParam(210, value);
			}
		}
		/// <summary>
		/// Параметр Param211 строка
		/// </summary>
		public virtual string Param211
		{
			get
			{
				return GetParam(211);
			}
			set
			{
				SetParam(211, value);
			}
		}
		/// <summary>
		/// Параметр Param212 строка
		/// </summary>
		public virtual string Param212
		{
			get
			{
				return GetParam(212);
			}
			set
			{
				SetParam(212, value);
			}
		}
		/// <summary>
		/// Параметр Param213 строка
		/// </summary>
		public virtual string Param213
		{
			get
			{
				return GetParam(213);
			}
			set
			{
				SetParam(213, value);
			}
		}
		/// <summary>
		/// Параметр Param214 строка
		/// </summary>
		public virtual string Param214
		{
			get
			{
				return GetParam(214);
			}
			set
			{
				// Writes _Param[213]; when the bounds test fails the old contents of the array and
				// of tb214 stay as they were.
				SetParam(214, value);
			}
		}
		/// <summary>
		/// Параметр Param215 строка
		/// </summary>
		public virtual string Param215
		{
			get
			{
				return GetParam(215);
			}
			set
			{
				SetParam(215, value);
			}
		}
		/// <summary>
		/// Параметр Param216 строка
		/// </summary>
		public virtual string Param216
		{
			get
			{
				return GetParam(216);
			}
			set
			{
				SetParam(216, value);
			}
		}
		/// <summary>
		/// Параметр Param217 строка
		/// </summary>
		public virtual string Param217
		{
			get
			{
				return GetParam(217);
			}
			set
			{
				SetParam(217, value);
			}
		}

		/// <summary>
		/// Параметр Param218 строка
		/// </summary>
		public virtual string Param218
		{
			get
			{
				return GetParam(218);
			}
			set
			{
				SetParam(218, value);
			}
		}
		/// <summary>
		/// Параметр Param219 строка
		/// </summary>
		public virtual string Param219
		{
			get
			{
				return GetParam(219);
			}
			set
			{
				SetParam(219, value);
			}
		}

		/// <summary>
		/// Параметр Param220 строка
		/// </summary>
		public virtual string Param220
		{
			get
			{
				// Param220 returns slot 219.
				return GetParam(220);
			}
			set
			{
				SetParam(220, value);
			}
		}
		/// <summary>
		/// Параметр Param221 строка
		/// </summary>
		public virtual string Param221
		{
			get
			{
				return GetParam(221);
			}
			set
			{
				SetParam(221, value);
			}
		}

		/// <summary>
		/// Параметр Param222 строка
		/// </summary>
		public virtual string Param222
		{
			get
			{
				return GetParam(222);
			}
			set
			{
				SetParam(222, value);
			}
		}

		/// <summary>
		/// Параметр Param223 строка
		/// </summary>
		public virtual string Param223
		{
			get
			{
				return GetParam(223);
			}
			set
			{
				SetParam(223, value);
			}
		}
		/// <summary>
		/// Параметр Param224 строка
		/// </summary>
		public virtual string Param224
		{
			get
			{
				return GetParam(224);
			}
			set
			{
				SetParam(224, value);
			}
		}
		/// <summary>
		/// Параметр Param225 строка
		/// </summary>
		public virtual string Param225
		{
			get
			{
				return GetParam(225);
			}
			set
			{
				SetParam(225, value);
			}
		}
		/// <summary>
		/// Параметр Param226 строка
		/// </summary>
		public virtual string Param226
		{
			get
			{
				return GetParam(226);
			}
			set
			{
				SetParam(226, value);
			}
		}
		/// <summary>
		/// Параметр Param227 строка
		/// </summary>
		public virtual string Param227
		{
			get
			{
				return GetParam(227);
			}
			set
			{
				SetParam(227, value);
			}
		}
		/// <summary>
		/// Параметр Param228 строка
		/// </summary>
		public virtual string Param228
		{
			get
			{
				return GetParam(228);
			}
			set
			{
				// Writes index 227 and refreshes tb228.
				SetParam(228, value);
			}
		}
		/// <summary>
		/// Параметр Param229 строка
		/// </summary>
		public virtual string Param229
		{
			get
			{
				return GetParam(229);
			}
			set
			{
				SetParam(229, value);
			}
		}

		/// <summary>
		/// Параметр Param230 строка
		/// </summary>
		public virtual string Param230
		{
			get
			{
				return GetParam(230);
			}
			set
			{
				SetParam(230, value);
			}
		}
		/// <summary>
		/// Параметр Param231 строка
		/// </summary>
		public virtual string Param231
		{
			get
			{
				return GetParam(231);
			}
			set
			{
				SetParam(231, value);
			}
		}
		/// <summary>
		/// Параметр Param232 строка
		/// </summary>
		public virtual string Param232
		{
			get
			{
				return GetParam(232);
			}
			set
			{
				SetParam(232, value);
			}
		}

		/// <summary>
		/// Параметр Param233 строка
		/// </summary>
		public virtual string Param233
		{
			get
			{
				return GetParam(233);
			}
			set
			{
				SetParam(233, value);
			}
		}
		/// <summary>
		/// Параметр Param234 строка
		/// </summary>
		public virtual string Param234
		{
			get
			{
				return GetParam(234);
			}
			set
			{
				SetParam(234, value);
			}
		}
		/// <summary>
		/// Параметр Param235 строка
		/// </summary>
		public virtual string Param235
		{
			get
			{
				return GetParam(235);
			}
			set
			{
				SetParam(235, value);
			}
		}
		/// <summary>
		/// Параметр Param236 строка
		/// </summary>
		public virtual string Param236
		{
			get
			{
				return GetParam(236);
			}
			set
			{
				// Writes _Param[235]; only the setter path touches the UI, never the getter.
				SetParam(236, value);
			}
		}
		/// <summary>
		/// Параметр Param237 строка
		/// </summary>
		public virtual string Param237
		{
			get
			{
				return GetParam(237);
			}
			set
			{
				SetParam(237, value);
			}
		}
		/// <summary>
		/// Параметр Param238 строка
		/// </summary>
		public virtual string Param238
		{
			get
			{
				return GetParam(238);
			}
			set
			{
				SetParam(238, value);
			}
		}
		/// <summary>
		/// Параметр Param239 строка
		/// </summary>
		public virtual string Param239
		{
			get
			{
				return GetParam(239);
			}
			set
			{
				SetParam(239, value);
			}
		}
		/// <summary>
		/// Параметр Param240 строка
		/// </summary>
		public virtual string Param240
		{
			get
			{
				return GetParam(240);
			}
			set
			{
				SetParam(240, value);
			}
		}
		/// <summary>
		/// Параметр Param241 строка
		/// </summary>
		public virtual string Param241
		{
			get
			{
				return GetParam(241);
			}
			set
			{
				SetParam(241, value);
			}
		}
		/// <summary>
		/// Параметр Param242 строка
		/// </summary>
		public virtual string Param242
		{
			get
			{
				return GetParam(242);
			}
			set
			{
				SetParam(242, value);
			}
		}
		/// <summary>
		/// Параметр Param243 строка
		/// </summary>
		public virtual string Param243
		{
			get
			{
				return GetParam(243);
			}
			set
			{
				// Stores into slot 242 and refreshes tb243, provided _Param has at least 243
				// elements.
				SetParam(243, value);
			}
		}
		/// <summary>
		/// Параметр Param244 строка
		/// </summary>
		public virtual string Param244
		{
			get
			{
				return GetParam(244);
			}
			set
			{
				SetParam(244, value);
			}
		}
		/// <summary>
		/// Параметр Param245 строка
		/// </summary>
		public virtual string Param245
		{
			get
			{
				return GetParam(245);
			}
			set
			{
				SetParam(245, value);
			}
		}

		/// <summary>
		/// Параметр Param246 строка
		/// </summary>
		public virtual string Param246
		{
			get
			{
				return GetParam(246);
			}
			set
			{
				SetParam(246, value);
			}
		}
		/// <summary>
		/// Параметр Param247 строка
		/// </summary>
		public virtual string Param247
		{
			get
			{
				return GetParam(247);
			}
			set
			{
				SetParam(247, value);
			}
		}
		/// <summary>
		/// Параметр Param248 строка
		/// </summary>
		public virtual string Param248
		{
			get
			{
				return GetParam(248);
			}
			set
			{
				SetParam(248, value);
			}
		}
		/// <summary>
		/// Параметр Param249 строка
		/// </summary>
		public virtual string Param249
		{
			get
			{
				return GetParam(249);
			}
			set
			{
				SetParam(249, value);
			}
		}
		/// <summary>
		/// Параметр Param250 строка
		/// </summary>
		public virtual string Param250
		{
			get
			{
				// Param250 reads _Param[249].
				return GetParam(250);
			}
			set
			{
				SetParam(250, value);
			}
		}
		/// <summary>
		/// Параметр Param251 строка
		/// </summary>
		public virtual string Param251
		{
			get
			{
				return GetParam(251);
			}
			set
			{
				SetParam(251, value);
			}
		}
		/// <summary>
		/// Параметр Param252 строка
		/// </summary>
		public virtual string Param252
		{
			get
			{
				return GetParam(252);
			}
			set
			{
				SetParam(252, value);
			}
		}
		/// <summary>
		/// Параметр Param253 строка
		/// </summary>
		public virtual string Param253
		{
			get
			{
				return GetParam(253);
			}
			set
			{
				SetParam(253, value);
			}
		}
		/// <summary>
		/// Параметр Param254 строка
		/// </summary>
		public virtual string Param254
		{
			get
			{
				return GetParam(254);
			}
			set
			{
				SetParam(254, value);
			}
		}
		/// <summary>
		/// Параметр Param255 строка
		/// </summary>
		public virtual string Param255
		{
			get
			{
				return GetParam(255);
			}
			set
			{
				SetParam(255, value);
			}
		}
		/// <summary>
		/// Параметр Param256 строка
		/// </summary>
		public virtual string Param256
		{
			get
			{
				// Reads index 255; numbers this size pose no problem, since N is a uint and the
				// slot is simply N - 1.
				return GetParam(256);
			}
			set
			{
				// Writes _Param[255] and refreshes tb256.
				SetParam(256, value);
			}
		}
		/// <summary>
		/// Параметр Param257 строка
		/// </summary>
		public virtual string Param257
		{
			get
			{
				return GetParam(257);
			}
			set
			{
				SetParam(257, value);
			}
		}
		/// <summary>
		/// Параметр Param258 строка
		/// </summary>
		public virtual string Param258
		{
			get
			{
				return GetParam(258);
			}
			set
			{
				SetParam(258, value);
			}
		}
		/// <summary>
		/// Параметр Param259 строка
		/// </summary>
		public virtual string Param259
		{
			get
			{
				return GetParam(259);
			}
			set
			{
				SetParam(259, value);
			}
		}

		/// <summary>
		/// Параметр Param260 строка
		/// </summary>
		public virtual string Param260
		{
			get
			{
				// Returns slot 259, or string.Empty while _Param is too short to reach it.
				return GetParam(260);
			}
			set
			{
				SetParam(260, value);
			}
		}
		/// <summary>
		/// Параметр Param261 строка
		/// </summary>
		public virtual string Param261
		{
			get
			{
				return GetParam(261);
			}
			set
			{
				SetParam(261, value);
			}
		}
		/// <summary>
		/// Параметр Param262 строка
		/// </summary>
		public virtual string Param262
		{
			get
			{
				return GetParam(262);
			}
			set
			{
				SetParam(262, value);
			}
		}
		/// <summary>
		/// Параметр Param263 строка
		/// </summary>
		public virtual string Param263
		{
			get
			{
				return GetParam(263);
			}
			set
			{
				SetParam(263, value);
			}
		}
		/// <summary>
		/// Параметр Param264 строка
		/// </summary>
		public virtual string Param264
		{
			get
			{
				return GetParam(264);
			}
			set
			{
				SetParam(264, value);
			}
		}
		/// <summary>
		/// Параметр Param265 строка
		/// </summary>
		public virtual string Param265
		{
			get
			{
				return GetParam(265);
			}
			set
			{
				SetParam(265, value);
			}
		}
		/// <summary>
		/// Параметр Param266 строка
		/// </summary>
		public virtual string Param266
		{
			get
			{
				return GetParam(266);
			}
			set
			{
				// Writes _Param[265] and notifies for tb266.
				SetParam(266, value);
			}
		}
		/// <summary>
		/// Параметр Param267 строка
		/// </summary>
		public virtual string Param267
		{
			get
			{
				return GetParam(267);
			}
			set
			{
				SetParam(267, value);
			}
		}
		/// <summary>
		/// Параметр Param268 строка
		/// </summary>
		public virtual string Param268
		{
			get
			{
				return GetParam(268);
			}
			set
			{
				SetParam(268, value);
			}
		}
		/// <summary>
		/// Параметр Param269 строка
		/// </summary>
		public virtual string Param269
		{
			get
			{
				return GetParam(269);
			}
			set
			{
				SetParam(269, value);
			}
		}
		/// <summary>
		/// Параметр Param270 строка
		/// </summary>
		public virtual string Param270
		{
			get
			{
				return GetParam(270);
			}
			set
			{
				SetParam(270, value);
			}
		}
		/// <summary>
		/// Параметр Param271 строка
		/// </summary>
		public virtual string Param271
		{
			get
			{
				return GetParam(271);
			}
			set
			{
				SetParam(271, value);
			}
		}

		/// <summary>
		/// Параметр Param272 строка
		/// </summary>
		public virtual string Param272
		{
			get
			{
				return GetParam(272);
			}
			set
			{
				SetParam(272, value);
			}
		}
		/// <summary>
		/// Параметр Param273 строка
		/// </summary>
		public virtual string Param273
		{
			get
			{
				return GetParam(273);
			}
			set
			{
				SetParam(273, value);
			}
		}
		/// <summary>
		/// Параметр Param274 строка
		/// </summary>
		public virtual string Param274
		{
			get
			{
				return GetParam(274);
			}
			set
			{
				// Stores into index 273 and refreshes tb274.
				SetParam(274, value);
			}
		}
		/// <summary>
		/// Параметр Param275 строка
		/// </summary>
		public virtual string Param275
		{
			get
			{
				return GetParam(275);
			}
			set
			{
				SetParam(275, value);
			}
		}
		/// <summary>
		/// Параметр Param276 строка
		/// </summary>
		public virtual string Param276
		{
			get
			{
				return GetParam(276);
			}
			set
			{
				SetParam(276, value);
			}
		}
		/// <summary>
		/// Параметр Param277 строка
		/// </summary>
		public virtual string Param277
		{
			get
			{
				return GetParam(277);
			}
			set
			{
				SetParam(277, value);
			}
		}
		/// <summary>
		/// Параметр Param278 строка
		/// </summary>
		public virtual string Param278
		{
			get
			{
				return GetParam(278);
			}
			set
			{
				SetParam(278, value);
			}
		}
		/// <summary>
		/// Параметр Param279 строка
		/// </summary>
		public virtual string Param279
		{
			get
			{
				return GetParam(279);
			}
			set
			{
				SetParam(279, value);
			}
		}
		/// <summary>
		/// Параметр Param280 строка
		/// </summary>
		public virtual string Param280
		{
			get
			{
				// Param280 reads _Param[279].
				return GetParam(280);
			}
			set
			{
				SetParam(280, value);
			}
		}
		/// <summary>
		/// Параметр Param281 строка
		/// </summary>
		public virtual string Param281
		{
			get
			{
				return GetParam(281);
			}
			set
			{
				SetParam(281, value);
			}
		}
		/// <summary>
		/// Параметр Param282 строка
		/// </summary>
		public virtual string Param282
		{
			get
			{
				return GetParam(282);
			}
			set
			{
				SetParam(282, value);
			}
		}
		/// <summary>
		/// Параметр Param283 строка
		/// </summary>
		public virtual string Param283
		{
			get
			{
				return GetParam(283);
			}
			set
			{
				SetParam(283, value);
			}
		}
		/// <summary>
		/// Параметр Param284 строка
		/// </summary>
		public virtual string Param284
		{
			get
			{
				return GetParam(284);
			}
			set
			{
				SetParam(284, value);
			}
		}
		/// <summary>
		/// Параметр Param285 строка
		/// </summary>
		public virtual string Param285
		{
			get
			{
				return GetParam(285);
			}
			set
			{
				// Writes slot 284; SetParamProverka reaches it only from a collection with at
				// least 285 entries.
				SetParam(285, value);
			}
		}

		/// <summary>
		/// Параметр Param286 строка
		/// </summary>
		public virtual string Param286
		{
			get
			{
				return GetParam(286);
			}
			set
			{
				SetParam(286, value);
			}
		}
		/// <summary>
		/// Параметр Param287 строка
		/// </summary>
		public virtual string Param287
		{
			get
			{
				return GetParam(287);
			}
			set
			{
				SetParam(287, value);
			}
		}
		/// <summary>
		/// Параметр Param288 строка
		/// </summary>
		public virtual string Param288
		{
			get
			{
				return GetParam(288);
			}
			set
			{
				SetParam(288, value);
			}
		}
		/// <summary>
		/// Параметр Param289 строка
		/// </summary>
		public virtual string Param289
		{
			get
			{
				return GetParam(289);
			}
			set
			{
				SetParam(289, value);
			}
		}

		/// <summary>
		/// Параметр Param290 строка
		/// </summary>
		public virtual string Param290
		{
			get
			{
				// Returns _Param[289]; GetParamProverka copies it to collection index 289.
				return GetParam(290);
			}
			set
			{
				SetParam(290, value);
			}
		}
		/// <summary>
		/// Параметр Param291 строка
		/// </summary>
		public virtual string Param291
		{
			get
			{
				return GetParam(291);
			}
			set
			{
				SetParam(291, value);
			}
		}
		/// <summary>
		/// Параметр Param292 строка
		/// </summary>
		public virtual string Param292
		{
			get
			{
				return GetParam(292);
			}
			set
			{
				SetParam(292, value);
			}
		}
		/// <summary>
		/// Параметр Param293 строка
		/// </summary>
		public virtual string Param293
		{
			get
			{
				return GetParam(293);
			}
			set
			{
				SetParam(293, value);
			}
		}
		/// <summary>
		/// Параметр Param294 строка
		/// </summary>
		public virtual string Param294
		{
			get
			{
				return GetParam(294);
			}
			set
			{
				SetParam(294, value);
			}
		}
		/// <summary>
		/// Параметр Param295 строка
		/// </summary>
		public virtual string Param295
		{
			get
			{
				return GetParam(295);
			}
			set
			{
				SetParam(295, value);
			}
		}
		/// <summary>
		/// Параметр Param296 строка
		/// </summary>
		public virtual string Param296
		{
			get
			{
				// Reads slot 295.
				return GetParam(296);
			}
			set
			{
				SetParam(296, value);
			}
		}
		/// <summary>
		/// Параметр Param297 строка
		/// </summary>
		public virtual string Param297
		{
			get
			{
				return GetParam(297);
			}
			set
			{
				SetParam(297, value);
			}
		}
		/// <summary>
		/// Параметр Param298 строка
		/// </summary>
		public virtual string Param298
		{
			get
			{
				return GetParam(298);
			}
			set
			{
				SetParam(298, value);
			}
		}
		/// <summary>
		/// Параметр Param299 строка
		/// </summary>
		public virtual string Param299
		{
			get
			{
				// Highest string property, reading _Param[298]. An array longer than 299 keeps its
				// later slots reachable only by calling GetParam and SetParam directly with a
				// larger N.
				return GetParam(299);
			}
			set
			{
				// Writes index 298 and refreshes tb299. This is the last property SetParamProverka
				// assigns, from collection element 298.
				SetParam(299, value);
			}
		}

		#endregion

		#region Параметры для графиков

		/// <summary>
		/// Параметры для графиков
		/// </summary>
		public string[] _ParamGraph = null;
		/// <summary>
		/// Параметр ParamGraph1 для построения графика
		/// </summary>
		public virtual string ParamGraph1
		{
			get
			{
				// Reads _ParamGraph[0] through GetParamGraph. Graph values are a separate array
				// from _Param, so ParamGraph1 and Param1 never share storage.
				return GetParamGraph(1);
			}
			set
			{
				// SetParamGraph writes only the array: there is no FindName lookup and no change
				// notification, so a control showing this value is not refreshed by this setter.
				SetParamGraph(1, value);
			}
		}

		/// <summary>
		/// Параметр ParamGraph2 для построения графика
		/// </summary>
		public virtual string ParamGraph2
		{
			get
			{
				// Maps to _ParamGraph[1]. A one-slot _ParamGraph fails the Length <= 1 test, so
				// this getter returns string.Empty.
				return GetParamGraph(2);
			}
			set
			{
				// A write to a null or too-short _ParamGraph is dropped without any signal, just
				// as on the string side.
				SetParamGraph(2, value);
			}
		}

		/// <summary>
		/// Параметр ParamGraph3 для построения графика
		/// </summary>
		public virtual string ParamGraph3
		{
			get
			{
				return GetParamGraph(3);
			}
			set
			{
				// Writes slot 2. SetParamProverka calls this with graph collection element 2 when
				// that collection has at least three entries.
				SetParamGraph(3, value);
			}
		}

		/// <summary>
		/// Параметр ParamGraph4 для построения графика
		/// </summary>
		public virtual string ParamGraph4
		{
			get
			{
				return GetParamGraph(4);
			}
			set
			{
				SetParamGraph(4, value);
			}
		}

		/// <summary>
		/// Параметр ParamGraph5 для построения графика
		/// </summary>
		public virtual string ParamGraph5
		{
			get
			{
				return GetParamGraph(5);
			}
			set
			{
				// Stores into _ParamGraph[4]; virtual, so a subclass override is what the bulk
				// copy calls.
				SetParamGraph(5, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph6 для построения графика
		/// </summary>
		public virtual string ParamGraph6
		{
			get
			{
				return GetParamGraph(6);
			}
			set
			{
				SetParamGraph(6, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph7 для построения графика
		/// </summary>
		public virtual string ParamGraph7
		{
			get
			{
				return GetParamGraph(7);
			}
			set
			{
				SetParamGraph(7, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph8 для построения графика
		/// </summary>
		public virtual string ParamGraph8
		{
			get
			{
				return GetParamGraph(8);
			}
			set
			{
				SetParamGraph(8, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph9 для построения графика
		/// </summary>
		public virtual string ParamGraph9
		{
			get
			{
				return GetParamGraph(9);
			}
			set
			{
				SetParamGraph(9, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph10 для построения графика
		/// </summary>
		public virtual string ParamGraph10
		{
			get
			{
				// Reads _ParamGraph[9]; returns null for an allocated slot never written,
				// string.Empty for a missing one.
				return GetParamGraph(10);
			}
			set
			{
				SetParamGraph(10, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph11 для построения графика
		/// </summary>
		public virtual string ParamGraph11
		{
			get
			{
				return GetParamGraph(11);
			}
			set
			{
				SetParamGraph(11, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph12 для построения графика
		/// </summary>
		public virtual string ParamGraph12
		{
			get
			{
				return GetParamGraph(12);
			}
			set
			{
				SetParamGraph(12, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph13 для построения графика
		/// </summary>
		public virtual string ParamGraph13
		{
			get
			{
				return GetParamGraph(13);
			}
			set
			{
				SetParamGraph(13, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph14 для построения графика
		/// </summary>
		public virtual string ParamGraph14
		{
			get
			{
				return GetParamGraph(14);
			}
			set
			{
				// Writes index 13 of the graph array.
				SetParamGraph(14, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph15 для построения графика
		/// </summary>
		public virtual string ParamGraph15
		{
			get
			{
				return GetParamGraph(15);
			}
			set
			{
				SetParamGraph(15, value);
			}
		}

		/// <summary>
		/// Параметр ParamGraph16 для построения графика
		/// </summary>
		public virtual string ParamGraph16
		{
			get
			{
				return GetParamGraph(16);
			}
			set
			{
				// Stores into _ParamGraph[15]; no UI work happens, so assigning many graph values
				// is cheap compared with the string properties.
				SetParamGraph(16, value);
			}
		}

		/// <summary>
		/// Параметр ParamGraph17 для построения графика
		/// </summary>
		public virtual string ParamGraph17
		{
			get
			{
				return GetParamGraph(17);
			}
			set
			{
				SetParamGraph(17, value);
			}
		}

		/// <summary>
		/// Параметр ParamGraph18 для построения графика
		/// </summary>
		public virtual string ParamGraph18
		{
			get
			{
				return GetParamGraph(18);
			}
			set
			{
				SetParamGraph(18, value);
			}
		}

		/// <summary>
		/// Параметр ParamGraph19 для построения графика
		/// </summary>
		public virtual string ParamGraph19
		{
			get
			{
				return GetParamGraph(19);
			}
			set
			{
				SetParamGraph(19, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph20 для построения графика
		/// </summary>
		public virtual string ParamGraph20
		{
			get
			{
				// Reads slot 19 of the graph array.
				return GetParamGraph(20);
			}
			set
			{
				SetParamGraph(20, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph21 для построения графика
		/// </summary>
		public virtual string ParamGraph21
		{
			get
			{
				return GetParamGraph(21);
			}
			set
			{
				SetParamGraph(21, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph22 для построения графика
		/// </summary>
		public virtual string ParamGraph22
		{
			get
			{
				return GetParamGraph(22);
			}
			set
			{
				SetParamGraph(22, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph23 для построения графика
		/// </summary>
		public virtual string ParamGraph23
		{
			get
			{
				return GetParamGraph(23);
			}
			set
			{
				SetParamGraph(23, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph24 для построения графика
		/// </summary>
		public virtual string ParamGraph24
		{
			get
			{
				return GetParamGraph(24);
			}
			set
			{
				SetParamGraph(24, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph25 для построения графика
		/// </summary>
		public virtual string ParamGraph25
		{
			get
			{
				return GetParamGraph(25);
			}
			set
			{
				// Writes _ParamGraph[24], filled in bulk from graph collection element 24.
				SetParamGraph(25, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph26 для построения графика
		/// </summary>
		public virtual string ParamGraph26
		{
			get
			{
				return GetParamGraph(26);
			}
			set
			{
				SetParamGraph(26, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph27 для построения графика
		/// </summary>
		public virtual string ParamGraph27
		{
			get
			{
				return GetParamGraph(27);
			}
			set
			{
				SetParamGraph(27, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph28 для построения графика
		/// </summary>
		public virtual string ParamGraph28
		{
			get
			{
				// Reads index 27.
				return GetParamGraph(28);
			}
			set
			{
				SetParamGraph(28, value);
			}
		}
		/// <summary>
		/// Параметр ParamGraph29 для построения графика
		/// </summary>
		public virtual string ParamGraph29
		{
			get
			{
				// Last graph property, reading _ParamGraph[28]. Graph slots beyond index 28 are
				// reachable only through GetParamGraph and SetParamGraph.
				return GetParamGraph(29);
			}
			set
			{
				// Writes _ParamGraph[28]; SetParamProverka never goes past this property, so graph
				// collection entries from index 29 onward are not copied.
				SetParamGraph(29, value);
			}
		}

		/// <summary>
		/// Collection of System.Windows.Point values, the plain x/y structure. The auto-property
		/// has no initializer, so it is null until something assigns a collection, and callers must
		/// check before adding points.
		/// </summary>
		public ObservableCollection<Point> ParamPoints
		{
			get;
			set;
		}
		/// <summary>
		/// Second point collection, separate from ParamPoints; it too starts as null.
		/// </summary>
		public ObservableCollection<Point> ParamPoints2
		{
			get;
			set;
		}
		/// <summary>
		/// Third point collection; being an ObservableCollection, it raises change events on add
		/// and remove once assigned.
		/// </summary>
		public ObservableCollection<Point> ParamPoints3
		{
			get;
			set;
		}


		#endregion

		#region методы для работы с параметрами 1-ой проверки (добтоел)

		/// <summary>
		/// Метод установки параметра
		/// </summary>
		/// <param name="N">Параметр</param>
		/// <param name="val">Значение параметра</param>
		public void SetParam(uint N, string val)
		{
			// With no array allocated the value is discarded, and neither the control refresh nor
			// the notification runs.
			if (_Param == null)
				return;

			// Zero has no slot. It is rejected before N - 1 is used, because N is uint and 0 - 1
			// would wrap to 4294967295 instead of going negative.
			if (N == 0)
				return;

			// Upper bound: with a 10-slot array, N = 11 gives 10 <= 10 and returns, while N = 10
			// passes and writes index 9.
			if (_Param.Length <= (N - 1))
				return;

			// The array is written before the control lookup, so anything the refresh or
			// notification reads back through GetParam sees the new value.
			_Param[N - 1] = val;

			// Control names are tb followed by the 1-based number, e.g. N = 57 gives tb57. A
			// control named any other way is not refreshed by this method.
			string nm = string.Format("tb{0}", N);

			// FindName searches this window's XAML name scope and returns null when no element has
			// that name. Null matches neither type test below, so nothing is refreshed, yet the
			// notification still fires.
			object tb = FindName(nm);
			// TextBox and TextBlock are distinct WPF classes, so for a given element at most one
			// of the two branches runs.
			if (tb is TextBox)
			{
				proc.UpdateDataFrameworkElement((tb as TextBox));
			}
			else
				if (tb is TextBlock)
				{
					// A TextBlock is passed to the same proc.UpdateDataFrameworkElement call as a
					// TextBox; any other element type under the name is ignored.
					proc.UpdateDataFrameworkElement((tb as TextBlock));
				}


			// The notification carries the control name, e.g. tb57, not the property name Param57.
			// It runs whenever the bounds checks passed, whatever FindName returned.
			NotifyPropertyChanged(nm);
		}

		/// <summary>
		/// Метод для получения параметра
		/// </summary>
		/// <param name="N">Номер параметра</param>
		public string GetParam(uint N)
		{
			// A missing array reads as string.Empty, so GetParamProverka gets empty text instead
			// of an exception.
			if (_Param == null)
				return string.Empty;

			// Number 0 has no slot and yields string.Empty.
			if (N == 0)
				return string.Empty;

			// Out of range: with _Param of length 5, GetParam(6) compares 5 <= 5 and returns
			// string.Empty.
			if (_Param.Length <= (N - 1))
				return string.Empty;

			// May return null for an allocated slot never assigned, so the string.Empty results
			// above do not mean every non-empty result is non-null.
			return _Param[N - 1];
		}


		/// <summary>
		/// Установка значений параметров для графиков
		/// </summary>
		/// <param name="N">Номер параметра</param>
		/// <param name="val">Значения параметра</param>
		public void SetParamGraph(uint N, string val)
		{
			// Graph writes need _ParamGraph allocated; otherwise the value is ignored.
			if (_ParamGraph == null)
				return;

			// Zero is rejected before subtracting, for the same unsigned-wrap reason as in
			// SetParam.
			if (N == 0)
				return;

			// For a 29-slot graph array, N = 30 gives 29 <= 29 and returns, while N = 29 writes
			// index 28.
			if (_ParamGraph.Length <= (N - 1))
				return;

			// The graph write ends here: unlike SetParam there is no control lookup or
			// notification.
			_ParamGraph[N - 1] = val;

		}

		/// <summary>
		/// Получение значения параметра для графиков
		/// </summary>
		/// <param name="N">Номер параметра</param>
		public string GetParamGraph(uint N)
		{
			// A missing graph array reads as string.Empty.
			if (_ParamGraph == null)
				return string.Empty;

			// Number 0 yields string.Empty.
			if (N == 0)
				return string.Empty;

			// Past the end yields string.Empty; e.g. a 10-slot array gives string.Empty for N =
			// 11.
			if (_ParamGraph.Length <= (N - 1))
				return string.Empty;

			// Returns the stored reference, null for a slot never assigned.
			return _ParamGraph[N - 1];
		}

		#endregion

		#region Методы для работы с коллекциями

		/// <summary>
		/// Заполнение проверки значениями
		/// </summary>
		/// <param name="CollectionParam">Коллекция с данными</param>
		public void SetParamProverka(System.Collections.Specialized.StringCollection CollectionParam, System.Collections.Specialized.StringCollection  CollectionGraph)
		{
			// A null CollectionParam skips the whole string block. The graph block below still
			// runs, so the two collections are copied independently.
			if (CollectionParam != null)
			{

				// Each test guards one index: element i goes to property Param(i+1). For a
				// 3-string collection only Param1 to Param3 are assigned; every other property
				// keeps its current value.
				if (CollectionParam.Count > (0))
				{
					// Assignment goes through the virtual setter, so it reaches SetParam, or an
					// override, and refreshes tb1 for each copied entry.
					Param1 = CollectionParam[0];
				}
				if (CollectionParam.Count > (1))
				{
					Param2 = CollectionParam[1];
				}
				if (CollectionParam.Count > (2))
				{
					Param3 = CollectionParam[2];
				}
				if (CollectionParam.Count > (3))
				{
					Param4 = CollectionParam[3];
				}
				if (CollectionParam.Count > (4))
				{
					Param5 = CollectionParam[4];
				}
				if (CollectionParam.Count > (5))
				{
					Param6 = CollectionParam[5];
				}
				if (CollectionParam.Count > (6))
				{
					Param7 = CollectionParam[6];
				}
				if (CollectionParam.Count > (7))
				{
					Param8 = CollectionParam[7];
				}
				if (CollectionParam.Count > (8))
				{
					Param9 = CollectionParam[8];
				}
				if (CollectionParam.Count > (9))
				{
					// Element 9 fills Param10. The tests do not stop early: a short collection
					// still runs all 299 comparisons, most of them failing.
					Param10 = CollectionParam[9];
				}
				if (CollectionParam.Count > (10))
				{
					Param11 = CollectionParam[10];
				}
				if (CollectionParam.Count > (11))
				{
					Param12 = CollectionParam[11];
				}
				if (CollectionParam.Count > (12))
				{
					Param13 = CollectionParam[12];
				}
				if (CollectionParam.Count > (13))
				{
					Param14 = CollectionParam[13];
				}
				if (CollectionParam.Count > (14))
				{
					Param15 = CollectionParam[14];
				}
				if (CollectionParam.Count > (15))
				{
					Param16 = CollectionParam[15];
				}
				if (CollectionParam.Count > (16))
				{
					Param17 = CollectionParam[16];
				}
				if (CollectionParam.Count > (17))
				{
					Param18 = CollectionParam[17];
				}
				if (CollectionParam.Count > (18))
				{
					Param19 = CollectionParam[18];
				}
				// For Count = 20 this is the last test that holds: element 19 lands in Param20,
				// and the remaining 279 tests fail.
				if (CollectionParam.Count > (19))
				{
					Param20 = CollectionParam[19];
				}
				// From here, a 20-entry collection assigns nothing more, so Param21 and later keep
				// their values from before the call.
				if (CollectionParam.Count > (20))
				{
					Param21 = CollectionParam[20];
				}
				if (CollectionParam.Count > (21))
				{
					Param22 = CollectionParam[21];
				}
				if (CollectionParam.Count > (22))
				{
					Param23 = CollectionParam[22];
				}
				if (CollectionParam.Count > (23))
				{
					Param24 = CollectionParam[23];
				}
				if (CollectionParam.Count > (24))
				{
					Param25 = CollectionParam[24];
				}
				if (CollectionParam.Count > (25))
				{
					Param26 = CollectionParam[25];
				}
				if (CollectionParam.Count > (26))
				{
					Param27 = CollectionParam[26];
				}
				if (CollectionParam.Count > (27))
				{
					Param28 = CollectionParam[27];
				}
				if (CollectionParam.Count > (28))
				{
					Param29 = CollectionParam[28];
				}
				if (CollectionParam.Count > (29))
				{
					Param30 = CollectionParam[29];
				}
				if (CollectionParam.Count > (30))
				{
					Param31 = CollectionParam[30];
				}
				if (CollectionParam.Count > (31))
				{
					Param32 = CollectionParam[31];
				}
				if (CollectionParam.Count > (32))
				{
					Param33 = CollectionParam[32];
				}
				if (CollectionParam.Count > (33))
				{
					Param34 = CollectionParam[33];
				}
				if (CollectionParam.Count > (34))
				{
					Param35 = CollectionParam[34];
				}
				if (CollectionParam.Count > (35))
				{
					Param36 = CollectionParam[35];
				}
				if (CollectionParam.Count > (36))
				{
					Param37 = CollectionParam[36];
				}
				if (CollectionParam.Count > (37))
				{
					Param38 = CollectionParam[37];
				}
				if (CollectionParam.Count > (38))
				{
					Param39 = CollectionParam[38];
				}
				if (CollectionParam.Count > (39))
				{
					Param40 = CollectionParam[39];
				}
				if (CollectionParam.Count > (40))
				{
					Param41 = CollectionParam[40];
				}
				if (CollectionParam.Count > (41))
				{
					Param42 = CollectionParam[41];
				}
				if (CollectionParam.Count > (42))
				{
					Param43 = CollectionParam[42];
				}
				if (CollectionParam.Count > (43))
				{
					Param44 = CollectionParam[43];
				}
				if (CollectionParam.Count > (44))
				{
					Param45 = CollectionParam[44];
				}
				if (CollectionParam.Count > (45))
				{
					Param46 = CollectionParam[45];
				}
				if (CollectionParam.Count > (46))
				{
					Param47 = CollectionParam[46];
				}
				if (CollectionParam.Count > (47))
				{
					Param48 = CollectionParam[47];
				}
				if (CollectionParam.Count > (48))
				{
					Param49 = CollectionParam[48];
				}
				// Element 49 fills Param50, so a 50-entry collection refreshes tb1 to tb50.
				if (CollectionParam.Count > (49))
				{
					Param50 = CollectionParam[49];
				}
				if (CollectionParam.Count > (50))
				{
					Param51 = CollectionParam[50];
				}
				if (CollectionParam.Count > (51))
				{
					Param52 = CollectionParam[51];
				}
				if (CollectionParam.Count > (52))
				{
					Param53 = CollectionParam[52];
				}
				if (CollectionParam.Count > (53))
				{
					Param54 = CollectionParam[53];
				}
				if (CollectionParam.Count > (54))
				{
					Param55 = CollectionParam[54];
				}
				if (CollectionParam.Count > (55))
				{
					Param56 = CollectionParam[55];
				}
				if (CollectionParam.Count > (56))
				{
					Param57 = CollectionParam[56];
				}
				if (CollectionParam.Count > (57))
				{
					Param58 = CollectionParam[57];
				}
				if (CollectionParam.Count > (58))
				{
					Param59 = CollectionParam[58];
				}
				if (CollectionParam.Count > (59))
				{
					Param60 = CollectionParam[59];
				}
				if (CollectionParam.Count > (60))
				{
					Param61 = CollectionParam[60];
				}
				if (CollectionParam.Count > (61))
				{
					Param62 = CollectionParam[61];
				}
				if (CollectionParam.Count > (62))
				{
					Param63 = CollectionParam[62];
				}
				if (CollectionParam.Count > (63))
				{
					Param64 = CollectionParam[63];
				}
				if (CollectionParam.Count > (64))
				{
					Param65 = CollectionParam[64];
				}
				if (CollectionParam.Count > (65))
				{
					Param66 = CollectionParam[65];
				}
				if (CollectionParam.Count > (66))
				{
					Param67 = CollectionParam[66];
				}
				if (CollectionParam.Count > (67))
				{
					Param68 = CollectionParam[67];
				}
				if (CollectionParam.Count > (68))
				{
					Param69 = CollectionParam[68];
				}
				if (CollectionParam.Count > (69))
				{
					Param70 = CollectionParam[69];
				}
				if (CollectionParam.Count > (70))
				{
					Param71 = CollectionParam[70];
				}
				if (CollectionParam.Count > (71))
				{
					Param72 = CollectionParam[71];
				}
				if (CollectionParam.Count > (72))
				{
					Param73 = CollectionParam[72];
				}
				if (CollectionParam.Count > (73))
				{
					Param74 = CollectionParam[73];
				}
				if (CollectionParam.Count > (74))
				{
					Param75 = CollectionParam[74];
				}
				if (CollectionParam.Count > (75))
				{
					Param76 = CollectionParam[75];
				}
				if (CollectionParam.Count > (76))
				{
					Param77 = CollectionParam[76];
				}
				if (CollectionParam.Count > (77))
				{
					Param78 = CollectionParam[77];
				}
				if (CollectionParam.Count > (78))
				{
					Param79 = CollectionParam[78];
				}
				if (CollectionParam.Count > (79))
				{
					Param80 = CollectionParam[79];
				}
				if (CollectionParam.Count > (80))
				{
					Param81 = CollectionParam[80];
				}
				if (CollectionParam.Count > (81))
				{
					Param82 = CollectionParam[81];
				}
				if (CollectionParam.Count > (82))
				{
					Param83 = CollectionParam[82];
				}
				if (CollectionParam.Count > (83))
				{
					Param84 = CollectionParam[83];
				}
				if (CollectionParam.Count > (84))
				{
					Param85 = CollectionParam[84];
				}
				if (CollectionParam.Count > (85))
				{
					Param86 = CollectionParam[85];
				}
				if (CollectionParam.Count > (86))
				{
					Param87 = CollectionParam[86];
				}
				if (CollectionParam.Count > (87))
				{
					Param88 = CollectionParam[87];
				}
				if (CollectionParam.Count > (88))
				{
					Param89 = CollectionParam[88];
				}
				if (CollectionParam.Count > (89))
				{
					Param90 = CollectionParam[89];
				}
				if (CollectionParam.Count > (90))
				{
					Param91 = CollectionParam[90];
				}
				if (CollectionParam.Count > (91))
				{
					Param92 = CollectionParam[91];
				}
				if (CollectionParam.Count > (92))
				{
					Param93 = CollectionParam[92];
				}
				if (CollectionParam.Count > (93))
				{
					Param94 = CollectionParam[93];
				}
				if (CollectionParam.Count > (94))
				{
					Param95 = CollectionParam[94];
				}
				if (CollectionParam.Count > (95))
				{
					Param96 = CollectionParam[95];
				}
				if (CollectionParam.Count > (96))
				{
					Param97 = CollectionParam[96];
				}
				if (CollectionParam.Count > (97))
				{
					Param98 = CollectionParam[97];
				}
				if (CollectionParam.Count > (98))
				{
					Param99 = CollectionParam[98];
				}
				// Element 99 goes to Param100; the shift by one between collection index and
				// property number holds throughout.
				if (CollectionParam.Count > (99))
				{
					Param100 = CollectionParam[99];
				}
				if (CollectionParam.Count > (100))
				{
					Param101 = CollectionParam[100];
				}
				if (CollectionParam.Count > (101))
				{
					Param102 = CollectionParam[101];
				}
				if (CollectionParam.Count > (102))
				{
					Param103 = CollectionParam[102];
				}
				if (CollectionParam.Count > (103))
				{
					Param104 = CollectionParam[103];
				}
				if (CollectionParam.Count > (104))
				{
					Param105 = CollectionParam[104];
				}
				if (CollectionParam.Count > (105))
				{
					Param106 = CollectionParam[105];
				}
				if (CollectionParam.Count > (106))
				{
					Param107 = CollectionParam[106];
				}
				if (CollectionParam.Count > (107))
				{
					Param108 = CollectionParam[107];
				}
				if (CollectionParam.Count > (108))
				{
					Param109 = CollectionParam[108];
				}
				if (CollectionParam.Count > (109))
				{
					Param110 = CollectionParam[109];
				}
				if (CollectionParam.Count > (110))
				{
					Param111 = CollectionParam[110];
				}
				if (CollectionParam.Count > (111))
				{
					Param112 = CollectionParam[111];
				}
				if (CollectionParam.Count > (112))
				{
					Param113 = CollectionParam[112];
				}
				if (CollectionParam.Count > (113))
				{
					Param114 = CollectionParam[113];
				}
				if (CollectionParam.Count > (114))
				{
					Param115 = CollectionParam[114];
				}
				if (CollectionParam.Count > (115))
				{
					Param116 = CollectionParam[115];
				}
				if (CollectionParam.Count > (116))
				{
					Param117 = CollectionParam[116];
				}
				if (CollectionParam.Count > (117))
				{
					Param118 = CollectionParam[117];
				}
				if (CollectionParam.Count > (118))
				{
					Param119 = CollectionParam[118];
				}
				if (CollectionParam.Count > (119))
				{
					Param120 = CollectionParam[119];
				}
				if (CollectionParam.Count > (120))
				{
					Param121 = CollectionParam[120];
				}
				if (CollectionParam.Count > (121))
				{
					Param122 = CollectionParam[121];
				}
				if (CollectionParam.Count > (122))
				{
					Param123 = CollectionParam[122];
				}
				if (CollectionParam.Count > (123))
				{
					Param124 = CollectionParam[123];
				}
				if (CollectionParam.Count > (124))
				{
					Param125 = CollectionParam[124];
				}
				if (CollectionParam.Count > (125))
				{
					Param126 = CollectionParam[125];
				}
				if (CollectionParam.Count > (126))
				{
					Param127 = CollectionParam[126];
				}
				if (CollectionParam.Count > (127))
				{
					Param128 = CollectionParam[127];
				}
				if (CollectionParam.Count > (128))
				{
					Param129 = CollectionParam[128];
				}
				if (CollectionParam.Count > (129))
				{
					Param130 = CollectionParam[129];
				}
				if (CollectionParam.Count > (130))
				{
					Param131 = CollectionParam[130];
				}
				if (CollectionParam.Count > (131))
				{
					Param132 = CollectionParam[131];
				}
				if (CollectionParam.Count > (132))
				{
					Param133 = CollectionParam[132];
				}
				if (CollectionParam.Count > (133))
				{
					Param134 = CollectionParam[133];
				}
				if (CollectionParam.Count > (134))
				{
					Param135 = CollectionParam[134];
				}
				if (CollectionParam.Count > (135))
				{
					Param136 = CollectionParam[135];
				}
				if (CollectionParam.Count > (136))
				{
					Param137 = CollectionParam[136];
				}
				if (CollectionParam.Count > (137))
				{
					Param138 = CollectionParam[137];
				}
				if (CollectionParam.Count > (138))
				{
					Param139 = CollectionParam[138];
				}
				if (CollectionParam.Count > (139))
				{
					Param140 = CollectionParam[139];
				}
				if (CollectionParam.Count > (140))
				{
					Param141 = CollectionParam[140];
				}
				if (CollectionParam.Count > (141))
				{
					Param142 = CollectionParam[141];
				}
				if (CollectionParam.Count > (142))
				{
					Param143 = CollectionParam[142];
				}
				if (CollectionParam.Count > (143))
				{
					Param144 = CollectionParam[143];
				}
				if (CollectionParam.Count > (144))
				{
					Param145 = CollectionParam[144];
				}
				if (CollectionParam.Count > (145))
				{
					Param146 = CollectionParam[145];
				}
				if (CollectionParam.Count > (146))
				{
					Param147 = CollectionParam[146];
				}
				if (CollectionParam.Count > (147))
				{
					Param148 = CollectionParam[147];
				}
				if (CollectionParam.Count > (148))
				{
					Param149 = CollectionParam[148];
				}
				// Element 149 fills Param150.
				if (CollectionParam.Count > (149))
				{
					Param150 = CollectionParam[149];
				}
				if (CollectionParam.Count > (150))
				{
					Param151 = CollectionParam[150];
				}
				if (CollectionParam.Count > (151))
				{
					Param152 = CollectionParam[151];
				}
				if (CollectionParam.Count > (152))
				{
					Param153 = CollectionParam[152];
				}
				if (CollectionParam.Count > (153))
				{
					Param154 = CollectionParam[153];
				}
				if (CollectionParam.Count > (154))
				{
					Param155 = CollectionParam[154];
				}
				if (CollectionParam.Count > (155))
				{
					Param156 = CollectionParam[155];
				}
				if (CollectionParam.Count > (156))
				{
					Param157 = CollectionParam[156];
				}
				if (CollectionParam.Count > (157))
				{
					Param158 = CollectionParam[157];
				}
				if (CollectionParam.Count > (158))
				{
					Param159 = CollectionParam[158];
				}
				if (CollectionParam.Count > (159))
				{
					Param160 = CollectionParam[159];
				}
				if (CollectionParam.Count > (160))
				{
					Param161 = CollectionParam[160];
				}
				if (CollectionParam.Count > (161))
				{
					Param162 = CollectionParam[161];
				}
				if (CollectionParam.Count > (162))
				{
					Param163 = CollectionParam[162];
				}
				if (CollectionParam.Count > (163))
				{
					Param164 = CollectionParam[163];
				}
				if (CollectionParam.Count > (164))
				{
					Param165 = CollectionParam[164];
				}
				if (CollectionParam.Count > (165))
				{
					Param166 = CollectionParam[165];
				}
				if (CollectionParam.Count > (166))
				{
					Param167 = CollectionParam[166];
				}
				if (CollectionParam.Count > (167))
				{
					Param168 = CollectionParam[167];
				}
				if (CollectionParam.Count > (168))
				{
					Param169 = CollectionParam[168];
				}
				if (CollectionParam.Count > (169))
				{
					Param170 = CollectionParam[169];
				}
				if (CollectionParam.Count > (170))
				{
					Param171 = CollectionParam[170];
				}
				if (CollectionParam.Count > (171))
				{
					Param172 = CollectionParam[171];
				}
				if (CollectionParam.Count > (172))
				{
					Param173 = CollectionParam[172];
				}
				if (CollectionParam.Count > (173))
				{
					Param174 = CollectionParam[173];
				}
				if (CollectionParam.Count > (174))
				{
					Param175 = CollectionParam[174];
				}
				if (CollectionParam.Count > (175))
				{
					Param176 = CollectionParam[175];
				}
				if (CollectionParam.Count > (176))
				{
					Param177 = CollectionParam[176];
				}
				if (CollectionParam.Count > (177))
				{
					Param178 = CollectionParam[177];
				}
				if (CollectionParam.Count > (178))
				{
					Param179 = CollectionParam[178];
				}
				if (CollectionParam.Count > (179))
				{
					Param180 = CollectionParam[179];
				}
				if (CollectionParam.Count > (180))
				{
					Param181 = CollectionParam[180];
				}
				if (CollectionParam.Count > (181))
				{
					Param182 = CollectionParam[181];
				}
				if (CollectionParam.Count > (182))
				{
					Param183 = CollectionParam[182];
				}
				if (CollectionParam.Count > (183))
				{
					Param184 = CollectionParam[183];
				}
				if (CollectionParam.Count > (184))
				{
					Param185 = CollectionParam[184];
				}
				if (CollectionParam.Count > (185))
				{
					Param186 = CollectionParam[185];
				}
				if (CollectionParam.Count > (186))
				{
					Param187 = CollectionParam[186];
				}
				if (CollectionParam.Count > (187))
				{
					Param188 = CollectionParam[187];
				}
				if (CollectionParam.Count > (188))
				{
					Param189 = CollectionParam[188];
				}
				if (CollectionParam.Count > (189))
				{
					Param190 = CollectionParam[189];
				}
				if (CollectionParam.Count > (190))
				{
					Param191 = CollectionParam[190];
				}
				if (CollectionParam.Count > (191))
				{
					Param192 = CollectionParam[191];
				}
				if (CollectionParam.Count > (192))
				{
					Param193 = CollectionParam[192];
				}
				if (CollectionParam.Count > (193))
				{
					Param194 = CollectionParam[193];
				}
				if (CollectionParam.Count > (194))
				{
					Param195 = CollectionParam[194];
				}
				if (CollectionParam.Count > (195))
				{
					Param196 = CollectionParam[195];
				}
				if (CollectionParam.Count > (196))
				{
					Param197 = CollectionParam[196];
				}
				if (CollectionParam.Count > (197))
				{
					Param198 = CollectionParam[197];
				}
				if (CollectionParam.Count > (198))
				{
					Param199 = CollectionParam[198];
				}
				// Element 199 fills Param200. Each copy still depends on _Param being long enough,
				// because the setter drops writes past its end.
				if (CollectionParam.Count > (199))
				{
					Param200 = CollectionParam[199];
				}
				if (CollectionParam.Count > (200))
				{
					Param201 = CollectionParam[200];
				}
				if (CollectionParam.Count > (201))
				{
					Param202 = CollectionParam[201];
				}
				if (CollectionParam.Count > (202))
				{
					Param203 = CollectionParam[202];
				}
				if (CollectionParam.Count > (203))
				{
					Param204 = CollectionParam[203];
				}
				if (CollectionParam.Count > (204))
				{
					Param205 = CollectionParam[204];
				}
				if (CollectionParam.Count > (205))
				{
					Param206 = CollectionParam[205];
				}
				if (CollectionParam.Count > (206))
				{
					Param207 = CollectionParam[206];
				}
				if (CollectionParam.Count > (207))
				{
					Param208 = CollectionParam[207];
				}
				if (CollectionParam.Count > (208))
				{
					Param209 = CollectionParam[208];
				}
				if (CollectionParam.Count > (209))
				{
					Param210 = CollectionParam[209];
				}
				if (CollectionParam.Count > (210))
				{
					Param211 = CollectionParam[210];
				}
				if (CollectionParam.Count > (211))
				{
					Param212 = CollectionParam[211];
				}
				if (CollectionParam.Count > (212))
				{
					Param213 = CollectionParam[212];
				}
				if (CollectionParam.Count > (213))
				{
					Param214 = CollectionParam[213];
				}
				if (CollectionParam.Count > (214))
				{
					Param215 = CollectionParam[214];
				}
				if (CollectionParam.Count > (215))
				{
					Param216 = CollectionParam[215];
				}
				if (CollectionParam.Count > (216))
				{
					Param217 = CollectionParam[216];
				}
				if (CollectionParam.Count > (217))
				{
					Param218 = CollectionParam[217];
				}
				if (CollectionParam.Count > (218))
				{
					Param219 = CollectionParam[218];
				}
				if (CollectionParam.Count > (219))
				{
					Param220 = CollectionParam[219];
				}
				if (CollectionParam.Count > (220))
				{
					Param221 = CollectionParam[220];
				}
				if (CollectionParam.Count > (221))
				{
					Param222 = CollectionParam[221];
				}
				if (CollectionParam.Count > (222))
				{
					Param223 = CollectionParam[222];
				}
				if (CollectionParam.Count > (223))
				{
					Param224 = CollectionParam[223];
				}
				if (CollectionParam.Count > (224))
				{
					Param225 = CollectionParam[224];
				}
				if (CollectionParam.Count > (225))
				{
					Param226 = CollectionParam[225];
				}
				if (CollectionParam.Count > (226))
				{
					Param227 = CollectionParam[226];
				}
				if (CollectionParam.Count > (227))
				{
					Param228 = CollectionParam[227];
				}
				if (CollectionParam.Count > (228))
				{
					Param229 = CollectionParam[228];
				}
				if (CollectionParam.Count > (229))
				{
					Param230 = CollectionParam[229];
				}
				if (CollectionParam.Count > (230))
				{
					Param231 = CollectionParam[230];
				}
				if (CollectionParam.Count > (231))
				{
					Param232 = CollectionParam[231];
				}
				if (CollectionParam.Count > (232))
				{
					Param233 = CollectionParam[232];
				}
				if (CollectionParam.Count > (233))
				{
					Param234 = CollectionParam[233];
				}
				if (CollectionParam.Count > (234))
				{
					Param235 = CollectionParam[234];
				}
				if (CollectionParam.Count > (235))
				{
					Param236 = CollectionParam[235];
				}
				if (CollectionParam.Count > (236))
				{
					Param237 = CollectionParam[236];
				}
				if (CollectionParam.Count > (237))
				{
					Param238 = CollectionParam[237];
				}
				if (CollectionParam.Count > (238))
				{
					Param239 = CollectionParam[238];
				}
				if (CollectionParam.Count > (239))
				{
					Param240 = CollectionParam[239];
				}
				if (CollectionParam.Count > (240))
				{
					Param241 = CollectionParam[240];
				}
				if (CollectionParam.Count > (241))
				{
					Param242 = CollectionParam[241];
				}
				if (CollectionParam.Count > (242))
				{
					Param243 = CollectionParam[242];
				}
				if (CollectionParam.Count > (243))
				{
					Param244 = CollectionParam[243];
				}
				if (CollectionParam.Count > (244))
				{
					Param245 = CollectionParam[244];
				}
				if (CollectionParam.Count > (245))
				{
					Param246 = CollectionParam[245];
				}
				if (CollectionParam.Count > (246))
				{
					Param247 = CollectionParam[246];
				}
				if (CollectionParam.Count > (247))
				{
					Param248 = CollectionParam[247];
				}
				if (CollectionParam.Count > (248))
				{
					Param249 = CollectionParam[248];
				}
				if (CollectionParam.Count > (249))
				{
					Param250 = CollectionParam[249];
				}
				if (CollectionParam.Count > (250))
				{
					Param251 = CollectionParam[250];
				}
				if (CollectionParam.Count > (251))
				{
					Param252 = CollectionParam[251];
				}
				if (CollectionParam.Count > (252))
				{
					Param253 = CollectionParam[252];
				}
				if (CollectionParam.Count > (253))
				{
					Param254 = CollectionParam[253];
				}
				// Element 254 goes to Param255, with no special handling around 255 or 256.
				if (CollectionParam.Count > (254))
				{
					Param255 = CollectionParam[254];
				}
				if (CollectionParam.Count > (255))
				{
					Param256 = CollectionParam[255];
				}
				if (CollectionParam.Count > (256))
				{
					Param257 = CollectionParam[256];
				}
				if (CollectionParam.Count > (257))
				{
					Param258 = CollectionParam[257];
				}
				if (CollectionParam.Count > (258))
				{
					Param259 = CollectionParam[258];
				}
				if (CollectionParam.Count > (259))
				{
					Param260 = CollectionParam[259];
				}
				if (CollectionParam.Count > (260))
				{
					Param261 = CollectionParam[260];
				}
				if (CollectionParam.Count > (261))
				{
					Param262 = CollectionParam[261];
				}
				if (CollectionParam.Count > (262))
				{
					Param263 = CollectionParam[262];
				}
				if (CollectionParam.Count > (263))
				{
					Param264 = CollectionParam[263];
				}
				if (CollectionParam.Count > (264))
				{
					Param265 = CollectionParam[264];
				}
				if (CollectionParam.Count > (265))
				{
					Param266 = CollectionParam[265];
				}
				if (CollectionParam.Count > (266))
				{
					Param267 = CollectionParam[266];
				}
				if (CollectionParam.Count > (267))
				{
					Param268 = CollectionParam[267];
				}
				if (CollectionParam.Count > (268))
				{
					Param269 = CollectionParam[268];
				}
				if (CollectionParam.Count > (269))
				{
					Param270 = CollectionParam[269];
				}
				if (CollectionParam.Count > (270))
				{
					Param271 = CollectionParam[270];
				}
				if (CollectionParam.Count > (271))
				{
					Param272 = CollectionParam[271];
				}
				if (CollectionParam.Count > (272))
				{
					Param273 = CollectionParam[272];
				}
				if (CollectionParam.Count > (273))
				{
					Param274 = CollectionParam[273];
				}
				if (CollectionParam.Count > (274))
				{
					Param275 = CollectionParam[274];
				}
				if (CollectionParam.Count > (275))
				{
					Param276 = CollectionParam[275];
				}
				if (CollectionParam.Count > (276))
				{
					Param277 = CollectionParam[276];
				}
				if (CollectionParam.Count > (277))
				{
					Param278 = CollectionParam[277];
				}
				if (CollectionParam.Count > (278))
				{
					Param279 = CollectionParam[278];
				}
				if (CollectionParam.Count > (279))
				{
					Param280 = CollectionParam[279];
				}
				if (CollectionParam.Count > (280))
				{
					Param281 = CollectionParam[280];
				}
				if (CollectionParam.Count > (281))
				{
					Param282 = CollectionParam[281];
				}
				if (CollectionParam.Count > (282))
				{
					Param283 = CollectionParam[282];
				}
				if (CollectionParam.Count > (283))
				{
					Param284 = CollectionParam[283];
				}
				if (CollectionParam.Count > (284))
				{
					Param285 = CollectionParam[284];
				}
				if (CollectionParam.Count > (285))
				{
					Param286 = CollectionParam[285];
				}
				if (CollectionParam.Count > (286))
				{
					Param287 = CollectionParam[286];
				}
				if (CollectionParam.Count > (287))
				{
					Param288 = CollectionParam[287];
				}
				if (CollectionParam.Count > (288))
				{
					Param289 = CollectionParam[288];
				}
				if (CollectionParam.Count > (289))
				{
					Param290 = CollectionParam[289];
				}
				if (CollectionParam.Count > (290))
				{
					Param291 = CollectionParam[290];
				}
				if (CollectionParam.Count > (291))
				{
					Param292 = CollectionParam[291];
				}
				if (CollectionParam.Count > (292))
				{
					Param293 = CollectionParam[292];
				}
				if (CollectionParam.Count > (293))
				{
					Param294 = CollectionParam[293];
				}
				if (CollectionParam.Count > (294))
				{
					Param295 = CollectionParam[294];
				}
				if (CollectionParam.Count > (295))
				{
					Param296 = CollectionParam[295];
				}
				if (CollectionParam.Count > (296))
				{
					Param297 = CollectionParam[296];
				}
				if (CollectionParam.Count > (297))
				{
					Param298 = CollectionParam[297];
				}
				// Last string step: element 298 fills Param299. Entries at index 299 and beyond
				// are never read, so a longer collection is cut short.
				if (CollectionParam.Count > (298))
				{
					Param299 = CollectionParam[298];
				}
			}

			// The graph collection is copied after the string parameters; a null here leaves every
			// ParamGraph value untouched.
			if (CollectionGraph != null)
			{
				// Graph assignments call SetParamGraph, which writes only the array, so this block
				// refreshes no controls.
				if (CollectionGraph.Count > (0))
				{
					// Element 0 goes to ParamGraph1, the same shift by one as for the string
					// parameters.
					ParamGraph1 = CollectionGraph[0];
				}
				if (CollectionGraph.Count > (1))
				{
					ParamGraph2 = CollectionGraph[1];
				}
				if (CollectionGraph.Count > (2))
				{
					ParamGraph3 = CollectionGraph[2];
				}
				if (CollectionGraph.Count > (3))
				{
					ParamGraph4 = CollectionGraph[3];
				}
				if (CollectionGraph.Count > (4))
				{
					ParamGraph5 = CollectionGraph[4];
				}
				if (CollectionGraph.Count > (5))
				{
					ParamGraph6 = CollectionGraph[5];
				}
				if (CollectionGraph.Count > (6))
				{
					ParamGraph7 = CollectionGraph[6];
				}
				if (CollectionGraph.Count > (7))
				{
					ParamGraph8 = CollectionGraph[7];
				}
				if (CollectionGraph.Count > (8))
				{
					ParamGraph9 = CollectionGraph[8];
				}
				if (CollectionGraph.Count > (9))
				{
					ParamGraph10 = CollectionGraph[9];
				}
				if (CollectionGraph.Count > (10))
				{
					ParamGraph11 = CollectionGraph[10];
				}
				if (CollectionGraph.Count > (11))
				{
					ParamGraph12 = CollectionGraph[11];
				}
				if (CollectionGraph.Count > (12))
				{
					ParamGraph13 = CollectionGraph[12];
				}
				if (CollectionGraph.Count > (13))
				{
					ParamGraph14 = CollectionGraph[13];
				}
				if (CollectionGraph.Count > (14))
				{
					ParamGraph15 = CollectionGraph[14];
				}
				if (CollectionGraph.Count > (15))
				{
					ParamGraph16 = CollectionGraph[15];
				}
				if (CollectionGraph.Count > (16))
				{
					ParamGraph17 = CollectionGraph[16];
				}
				if (CollectionGraph.Count > (17))
				{
					ParamGraph18 = CollectionGraph[17];
				}
				if (CollectionGraph.Count > (18))
				{
					ParamGraph19 = CollectionGraph[18];
				}
				if (CollectionGraph.Count > (19))
				{
					ParamGraph20 = CollectionGraph[19];
				}
				if (CollectionGraph.Count > (20))
				{
					ParamGraph21 = CollectionGraph[20];
				}
				if (CollectionGraph.Count > (21))
				{
					ParamGraph22 = CollectionGraph[21];
				}
				if (CollectionGraph.Count > (22))
				{
					ParamGraph23 = CollectionGraph[22];
				}
				if (CollectionGraph.Count > (23))
				{
					ParamGraph24 = CollectionGraph[23];
				}
				if (CollectionGraph.Count > (24))
				{
					ParamGraph25 = CollectionGraph[24];
				}
				if (CollectionGraph.Count > (25))
				{
					ParamGraph26 = CollectionGraph[25];
				}
				if (CollectionGraph.Count > (26))
				{
					ParamGraph27 = CollectionGraph[26];
				}
				if (CollectionGraph.Count > (27))
				{
					ParamGraph28 = CollectionGraph[27];
				}
				// Element 28 is the last one read; in a 35-entry graph collection, indices 29 to
				// 34 are ignored.
				if (CollectionGraph.Count > (28))
				{
					ParamGraph29 = CollectionGraph[28];
				}
			}

		}

		/// <summary>
		/// Считывание данных из формы и переводание их в коллекцию
		/// </summary>
		public void GetParamProverka(ref System.Collections.Specialized.StringCollection CollectionParam, ref System.Collections.Specialized.StringCollection CollectionGraph)
		{
			// Only overwrites existing entries: Count is never changed, so the caller must supply
			// collections already holding as many entries as values it wants back. An empty
			// collection receives nothing. The ref modifiers allow reference replacement, but only
			// element assignments are made, so the caller keeps the same collection objects.
			if (CollectionParam != null)
			{
				// Values are read through the virtual getters. If _Param is null, every entry
				// copied here becomes string.Empty, overwriting what the collection held.
				if (CollectionParam.Count > (0))
				{
					// Param1 goes to index 0, the reverse of the mapping in SetParamProverka, so a
					// set followed by a get round-trips the values when _Param is large enough.
					CollectionParam[0] = Param1;
				}

				if (CollectionParam.Count > (1))
				{
					CollectionParam[1] = Param2;
				}

				if (CollectionParam.Count > (2))
				{
					CollectionParam[2] = Param3;
				}
				if (CollectionParam.Count > (3))
				{
					CollectionParam[3] = Param4;
				}
				if (CollectionParam.Count > (4))
				{
					CollectionParam[4] = Param5;
				}
				if (CollectionParam.Count > (5))
				{
					CollectionParam[5] = Param6;
				}
				if (CollectionParam.Count > (6))
				{
					CollectionParam[6] = Param7;
				}
				if (CollectionParam.Count > (7))
				{
					CollectionParam[7] = Param8;
				}
				if (CollectionParam.Count > (8))
				{
					CollectionParam[8] = Param9;
				}
				if (CollectionParam.Count > (9))
				{
					CollectionParam[9] = Param10;
				}
				if (CollectionParam.Count > (10))
				{
					CollectionParam[10] = Param11;
				}
				if (CollectionParam.Count > (11))
				{
					CollectionParam[11] = Param12;
				}
				if (CollectionParam.Count > (12))
				{
					CollectionParam[12] = Param13;
				}
				if (CollectionParam.Count > (13))
				{
					CollectionParam[13] = Param14;
				}
				if (CollectionParam.Count > (14))
				{
					CollectionParam[14] = Param15;
				}
				if (CollectionParam.Count > (15))
				{
					CollectionParam[15] = Param16;
				}
				if (CollectionParam.Count > (16))
				{
					CollectionParam[16] = Param17;
				}
				if (CollectionParam.Count > (17))
				{
					CollectionParam[17] = Param18;
				}
				if (CollectionParam.Count > (18))
				{
					CollectionParam[18] = Param19;
				}
				// For a 20-entry collection this is the last write: index 19 receives Param20, and
				// indices past the end are never created.
				if (CollectionParam.Count > (19))
				{
					CollectionParam[19] = Param20;
				}
				if (CollectionParam.Count > (20))
				{
					CollectionParam[20] = Param21;
				}
				if (CollectionParam.Count > (21))
				{
					CollectionParam[21] = Param22;
				}
				if (CollectionParam.Count > (22))
				{
					CollectionParam[22] = Param23;
				}
				if (CollectionParam.Count > (23))
				{
					CollectionParam[23] = Param24;
				}
				if (CollectionParam.Count > (24))
				{
					CollectionParam[24] = Param25;
				}
				if (CollectionParam.Count > (25))
				{
					CollectionParam[25] = Param26;
				}
				if (CollectionParam.Count > (26))
				{
					CollectionParam[26] = Param27;
				}
				if (CollectionParam.Count > (27))
				{
					CollectionParam[27] = Param28;
				}
				if (CollectionParam.Count > (28))
				{
					CollectionParam[28] = Param29;
				}
				if (CollectionParam.Count > (29))
				{
					CollectionParam[29] = Param30;
				}
				if (CollectionParam.Count > (30))
				{
					CollectionParam[30] = Param31;
				}
				if (CollectionParam.Count > (31))
				{
					CollectionParam[31] = Param32;
				}
				if (CollectionParam.Count > (32))
				{
					CollectionParam[32] = Param33;
				}
				if (CollectionParam.Count > (33))
				{
					CollectionParam[33] = Param34;
				}
				if (CollectionParam.Count > (34))
				{
					CollectionParam[34] = Param35;
				}
				if (CollectionParam.Count > (35))
				{
					CollectionParam[35] = Param36;
				}
				if (CollectionParam.Count > (36))
				{
					CollectionParam[36] = Param37;
				}
				if (CollectionParam.Count > (37))
				{
					CollectionParam[37] = Param38;
				}
				if (CollectionParam.Count > (38))
				{
					CollectionParam[38] = Param39;
				}
				if (CollectionParam.Count > (39))
				{
					CollectionParam[39] = Param40;
				}
				if (CollectionParam.Count > (40))
				{
					CollectionParam[40] = Param41;
				}
				if (CollectionParam.Count > (41))
				{
					CollectionParam[41] = Param42;
				}
				if (CollectionParam.Count > (42))
				{
					CollectionParam[42] = Param43;
				}
				if (CollectionParam.Count > (43))
				{
					CollectionParam[43] = Param44;
				}
				if (CollectionParam.Count > (44))
				{
					CollectionParam[44] = Param45;
				}
				if (CollectionParam.Count > (45))
				{
					CollectionParam[45] = Param46;
				}
				if (CollectionParam.Count > (46))
				{
					CollectionParam[46] = Param47;
				}
				if (CollectionParam.Count > (47))
				{
					CollectionParam[47] = Param48;
				}
				if (CollectionParam.Count > (48))
				{
					CollectionParam[48] = Param49;
				}
				// Index 49 receives Param50. If _Param has only 40 slots, indices 40 to 49 are set
				// to string.Empty, because the getters return that past the array's end.
				if (CollectionParam.Count > (49))
				{
					CollectionParam[49] = Param50;
				}
				if (CollectionParam.Count > (50))
				{
					CollectionParam[50] = Param51;
				}
				if (CollectionParam.Count > (51))
				{
					CollectionParam[51] = Param52;
				}
				if (CollectionParam.Count > (52))
				{
					CollectionParam[52] = Param53;
				}
				if (CollectionParam.Count > (53))
				{
					CollectionParam[53] = Param54;
				}
				if (CollectionParam.Count > (54))
				{
					CollectionParam[54] = Param55;
				}
				if (CollectionParam.Count > (55))
				{
					CollectionParam[55] = Param56;
				}
				if (CollectionParam.Count > (56))
				{
					CollectionParam[56] = Param57;
				}
				if (CollectionParam.Count > (57))
				{
					CollectionParam[57] = Param58;
				}
				if (CollectionParam.Count > (58))
				{
					CollectionParam[58] = Param59;
				}
				if (CollectionParam.Count > (59))
				{
					CollectionParam[59] = Param60;
				}
				if (CollectionParam.Count > (60))
				{
					CollectionParam[60] = Param61;
				}
				if (CollectionParam.Count > (61))
				{
					CollectionParam[61] = Param62;
				}
				if (CollectionParam.Count > (62))
				{
					CollectionParam[62] = Param63;
				}
				if (CollectionParam.Count > (63))
				{
					CollectionParam[63] = Param64;
				}
				if (CollectionParam.Count > (64))
				{
					CollectionParam[64] = Param65;
				}
				if (CollectionParam.Count > (65))
				{
					CollectionParam[65] = Param66;
				}
				if (CollectionParam.Count > (66))
				{
					CollectionParam[66] = Param67;
				}
				if (CollectionParam.Count > (67))
				{
					CollectionParam[67] = Param68;
				}
				if (CollectionParam.Count > (68))
				{
					CollectionParam[68] = Param69;
				}
				if (CollectionParam.Count > (69))
				{
					CollectionParam[69] = Param70;
				}
				if (CollectionParam.Count > (70))
				{
					CollectionParam[70] = Param71;
				}
				if (CollectionParam.Count > (71))
				{
					CollectionParam[71] = Param72;
				}
				if (CollectionParam.Count > (72))
				{
					CollectionParam[72] = Param73;
				}
				if (CollectionParam.Count > (73))
				{
					CollectionParam[73] = Param74;
				}
				if (CollectionParam.Count > (74))
				{
					CollectionParam[74] = Param75;
				}
				if (CollectionParam.Count > (75))
				{
					CollectionParam[75] = Param76;
				}
				if (CollectionParam.Count > (76))
				{
					CollectionParam[76] = Param77;
				}
				if (CollectionParam.Count > (77))
				{
					CollectionParam[77] = Param78;
				}
				if (CollectionParam.Count > (78))
				{
					CollectionParam[78] = Param79;
				}
				if (CollectionParam.Count > (79))
				{
					CollectionParam[79] = Param80;
				}
				if (CollectionParam.Count > (80))
				{
					CollectionParam[80] = Param81;
				}
				if (CollectionParam.Count > (81))
				{
					CollectionParam[81] = Param82;
				}
				if (CollectionParam.Count > (82))
				{
					CollectionParam[82] = Param83;
				}
				if (CollectionParam.Count > (83))
				{
					CollectionParam[83] = Param84;
				}
				if (CollectionParam.Count > (84))
				{
					CollectionParam[84] = Param85;
				}
				if (CollectionParam.Count > (85))
				{
					CollectionParam[85] = Param86;
				}
				if (CollectionParam.Count > (86))
				{
					CollectionParam[86] = Param87;
				}
				if (CollectionParam.Count > (87))
				{
					CollectionParam[87] = Param88;
				}
				if (CollectionParam.Count > (88))
				{
					CollectionParam[88] = Param89;
				}
				if (CollectionParam.Count > (89))
				{
					CollectionParam[89] = Param90;
				}
				if (CollectionParam.Count > (90))
				{
					CollectionParam[90] = Param91;
				}
				if (CollectionParam.Count > (91))
				{
					CollectionParam[91] = Param92;
				}
				if (CollectionParam.Count > (92))
				{
					CollectionParam[92] = Param93;
				}
				if (CollectionParam.Count > (93))
				{
					CollectionParam[93] = Param94;
				}
				if (CollectionParam.Count > (94))
				{
					CollectionParam[94] = Param95;
				}
				if (CollectionParam.Count > (95))
				{
					CollectionParam[95] = Param96;
				}
				if (CollectionParam.Count > (96))
				{
					CollectionParam[96] = Param97;
				}
				if (CollectionParam.Count > (97))
				{
					CollectionParam[97] = Param98;
				}
				if (CollectionParam.Count > (98))
				{
					CollectionParam[98] = Param99;
				}
				// Index 99 receives Param100.
				if (CollectionParam.Count > (99))
				{
					CollectionParam[99] = Param100;
				}
				if (CollectionParam.Count > (100))
				{
					CollectionParam[100] = Param101;
				}
				if (CollectionParam.Count > (101))
				{
					CollectionParam[101] = Param102;
				}
				if (CollectionParam.Count > (102))
				{
					CollectionParam[102] = Param103;
				}
				if (CollectionParam.Count > (103))
				{
					CollectionParam[103] = Param104;
				}
				if (CollectionParam.Count > (104))
				{
					CollectionParam[104] = Param105;
				}
				if (CollectionParam.Count > (105))
				{
					CollectionParam[105] = Param106;
				}
				if (CollectionParam.Count > (106))
				{
					CollectionParam[106] = Param107;
				}
				if (CollectionParam.Count > (107))
				{
					CollectionParam[107] = Param108;
				}
				if (CollectionParam.Count > (108))
				{
					CollectionParam[108] = Param109;
				}
				if (CollectionParam.Count > (109))
				{
					CollectionParam[109] = Param110;
				}
				if (CollectionParam.Count > (110))
				{
					CollectionParam[110] = Param111;
				}
				if (CollectionParam.Count > (111))
				{
					CollectionParam[111] = Param112;
				}
				if (CollectionParam.Count > (112))
				{
					CollectionParam[112] = Param113;
				}
				if (CollectionParam.Count > (113))
				{
					CollectionParam[113] = Param114;
				}
				if (CollectionParam.Count > (114))
				{
					CollectionParam[114] = Param115;
				}
				if (CollectionParam.Count > (115))
				{
					CollectionParam[115] = Param116;
				}
				if (CollectionParam.Count > (116))
				{
					CollectionParam[116] = Param117;
				}
				if (CollectionParam.Count > (117))
				{
					CollectionParam[117] = Param118;
				}
				if (CollectionParam.Count > (118))
				{
					CollectionParam[118] = Param119;
				}
				if (CollectionParam.Count > (119))
				{
					CollectionParam[119] = Param120;
				}
				if (CollectionParam.Count > (120))
				{
					CollectionParam[120] = Param121;
				}
				if (CollectionParam.Count > (121))
				{
					CollectionParam[121] = Param122;
				}
				if (CollectionParam.Count > (122))
				{
					CollectionParam[122] = Param123;
				}
				if (CollectionParam.Count > (123))
				{
					CollectionParam[123] = Param124;
				}
				if (CollectionParam.Count > (124))
				{
					CollectionParam[124] = Param125;
				}
				if (CollectionParam.Count > (125))
				{
					CollectionParam[125] = Param126;
				}
				if (CollectionParam.Count > (126))
				{
					CollectionParam[126] = Param127;
				}
				if (CollectionParam.Count > (127))
				{
					CollectionParam[127] = Param128;
				}
				if (CollectionParam.Count > (128))
				{
					CollectionParam[128] = Param129;
				}
				if (CollectionParam.Count > (129))
				{
					CollectionParam[129] = Param130;
				}
				if (CollectionParam.Count > (130))
				{
					CollectionParam[130] = Param131;
				}
				if (CollectionParam.Count > (131))
				{
					CollectionParam[131] = Param132;
				}
				if (CollectionParam.Count > (132))
				{
					CollectionParam[132] = Param133;
				}
				if (CollectionParam.Count > (133))
				{
					CollectionParam[133] = Param134;
				}
				if (CollectionParam.Count > (134))
				{
					CollectionParam[134] = Param135;
				}
				if (CollectionParam.Count > (135))
				{
					CollectionParam[135] = Param136;
				}
				if (CollectionParam.Count > (136))
				{
					CollectionParam[136] = Param137;
				}
				if (CollectionParam.Count > (137))
				{
					CollectionParam[137] = Param138;
				}
				if (CollectionParam.Count > (138))
				{
					CollectionParam[138] = Param139;
				}
				if (CollectionParam.Count > (139))
				{
					CollectionParam[139] = Param140;
				}
				if (CollectionParam.Count > (140))
				{
					CollectionParam[140] = Param141;
				}
				if (CollectionParam.Count > (141))
				{
					CollectionParam[141] = Param142;
				}
				if (CollectionParam.Count > (142))
				{
					CollectionParam[142] = Param143;
				}
				if (CollectionParam.Count > (143))
				{
					CollectionParam[143] = Param144;
				}
				if (CollectionParam.Count > (144))
				{
					CollectionParam[144] = Param145;
				}
				if (CollectionParam.Count > (145))
				{
					CollectionParam[145] = Param146;
				}
				if (CollectionParam.Count > (146))
				{
					CollectionParam[146] = Param147;
				}
				if (CollectionParam.Count > (147))
				{
					CollectionParam[147] = Param148;
				}
				if (CollectionParam.Count > (148))
				{
					CollectionParam[148] = Param149;
				}
				if (CollectionParam.Count > (149))
				{
					CollectionParam[149] = Param150;
				}
				if (CollectionParam.Count > (150))
				{
					CollectionParam[150] = Param151;
				}
				if (CollectionParam.Count > (151))
				{
					CollectionParam[151] = Param152;
				}
				if (CollectionParam.Count > (152))
				{
					CollectionParam[152] = Param153;
				}
				if (CollectionParam.Count > (153))
				{
					CollectionParam[153] = Param154;
				}
				if (CollectionParam.Count > (154))
				{
					CollectionParam[154] = Param155;
				}
				if (CollectionParam.Count > (155))
				{
					CollectionParam[155] = Param156;
				}
				if (CollectionParam.Count > (156))
				{
					CollectionParam[156] = Param157;
				}
				if (CollectionParam.Count > (157))
				{
					CollectionParam[157] = Param158;
				}
				if (CollectionParam.Count > (158))
				{
					CollectionParam[158] = Param159;
				}
				if (CollectionParam.Count > (159))
				{
					CollectionParam[159] = Param160;
				}
				if (CollectionParam.Count > (160))
				{
					CollectionParam[160] = Param161;
				}
				if (CollectionParam.Count > (161))
				{
					CollectionParam[161] = Param162;
				}
				if (CollectionParam.Count > (162))
				{
					CollectionParam[162] = Param163;
				}
				if (CollectionParam.Count > (163))
				{
					CollectionParam[163] = Param164;
				}
				if (CollectionParam.Count > (164))
				{
					CollectionParam[164] = Param165;
				}
				if (CollectionParam.Count > (165))
				{
					CollectionParam[165] = Param166;
				}
				if (CollectionParam.Count > (166))
				{
					CollectionParam[166] = Param167;
				}
				if (CollectionParam.Count > (167))
				{
					CollectionParam[167] = Param168;
				}
				if (CollectionParam.Count > (168))
				{
					CollectionParam[168] = Param169;
				}
				if (CollectionParam.Count > (169))
				{
					CollectionParam[169] = Param170;
				}
				if (CollectionParam.Count > (170))
				{
					CollectionParam[170] = Param171;
				}
				if (CollectionParam.Count > (171))
				{
					CollectionParam[171] = Param172;
				}
				if (CollectionParam.Count > (172))
				{
					CollectionParam[172] = Param173;
				}
				if (CollectionParam.Count > (173))
				{
					CollectionParam[173] = Param174;
				}
				if (CollectionParam.Count > (174))
				{
					CollectionParam[174] = Param175;
				}
				if (CollectionParam.Count > (175))
				{
					CollectionParam[175] = Param176;
				}
				if (CollectionParam.Count > (176))
				{
					CollectionParam[176] = Param177;
				}
				if (CollectionParam.Count > (177))
				{
					CollectionParam[177] = Param178;
				}
				if (CollectionParam.Count > (178))
				{
					CollectionParam[178] = Param179;
				}
				if (CollectionParam.Count > (179))
				{
					CollectionParam[179] = Param180;
				}
				if (CollectionParam.Count > (180))
				{
					CollectionParam[180] = Param181;
				}
				if (CollectionParam.Count > (181))
				{
					CollectionParam[181] = Param182;
				}
				if (CollectionParam.Count > (182))
				{
					CollectionParam[182] = Param183;
				}
				if (CollectionParam.Count > (183))
				{
					CollectionParam[183] = Param184;
				}
				if (CollectionParam.Count > (184))
				{
					CollectionParam[184] = Param185;
				}
				if (CollectionParam.Count > (185))
				{
					CollectionParam[185] = Param186;
				}
				if (CollectionParam.Count > (186))
				{
					CollectionParam[186] = Param187;
				}
				if (CollectionParam.Count > (187))
				{
					CollectionParam[187] = Param188;
				}
				if (CollectionParam.Count > (188))
				{
					CollectionParam[188] = Param189;
				}
				if (CollectionParam.Count > (189))
				{
					CollectionParam[189] = Param190;
				}
				if (CollectionParam.Count > (190))
				{
					CollectionParam[190] = Param191;
				}
				if (CollectionParam.Count > (191))
				{
					CollectionParam[191] = Param192;
				}
				if (CollectionParam.Count > (192))
				{
					CollectionParam[192] = Param193;
				}
				if (CollectionParam.Count > (193))
				{
					CollectionParam[193] = Param194;
				}
				if (CollectionParam.Count > (194))
				{
					CollectionParam[194] = Param195;
				}
				if (CollectionParam.Count > (195))
				{
					CollectionParam[195] = Param196;
				}
				if (CollectionParam.Count > (196))
				{
					CollectionParam[196] = Param197;
				}
				if (CollectionParam.Count > (197))
				{
					CollectionParam[197] = Param198;
				}
				if (CollectionParam.Count > (198))
				{
					CollectionParam[198] = Param199;
				}
				// Index 199 receives Param200; a null slot in _Param is copied into the collection
				// as null.
				if (CollectionParam.Count > (199))
				{
					CollectionParam[199] = Param200;
				}
				if (CollectionParam.Count > (200))
				{
					CollectionParam[200] = Param201;
				}
				if (CollectionParam.Count > (201))
				{
					CollectionParam[201] = Param202;
				}
				if (CollectionParam.Count > (202))
				{
					CollectionParam[202] = Param203;
				}
				if (CollectionParam.Count > (203))
				{
					CollectionParam[203] = Param204;
				}
				if (CollectionParam.Count > (204))
				{
					CollectionParam[204] = Param205;
				}
				if (CollectionParam.Count > (205))
				{
					CollectionParam[205] = Param206;
				}
				if (CollectionParam.Count > (206))
				{
					CollectionParam[206] = Param207;
				}
				if (CollectionParam.Count > (207))
				{
					CollectionParam[207] = Param208;
				}
				if (CollectionParam.Count > (208))
				{
					CollectionParam[208] = Param209;
				}
				if (CollectionParam.Count > (209))
				{
					CollectionParam[209] = Param210;
				}
				if (CollectionParam.Count > (210))
				{
					CollectionParam[210] = Param211;
				}
				if (CollectionParam.Count > (211))
				{
					CollectionParam[211] = Param212;
				}
				if (CollectionParam.Count > (212))
				{
					CollectionParam[212] = Param213;
				}
				if (CollectionParam.Count > (213))
				{
					CollectionParam[213] = Param214;
				}
				if (CollectionParam.Count > (214))
				{
					CollectionParam[214] = Param215;
				}
				if (CollectionParam.Count > (215))
				{
					CollectionParam[215] = Param216;
				}
				if (CollectionParam.Count > (216))
				{
					CollectionParam[216] = Param217;
				}
				if (CollectionParam.Count > (217))
				{
					CollectionParam[217] = Param218;
				}
				if (CollectionParam.Count > (218))
				{
					CollectionParam[218] = Param219;
				}
				if (CollectionParam.Count > (219))
				{
					CollectionParam[219] = Param220;
				}
				if (CollectionParam.Count > (220))
				{
					CollectionParam[220] = Param221;
				}
				if (CollectionParam.Count > (221))
				{
					CollectionParam[221] = Param222;
				}
				if (CollectionParam.Count > (222))
				{
					CollectionParam[222] = Param223;
				}
				if (CollectionParam.Count > (223))
				{
					CollectionParam[223] = Param224;
				}
				if (CollectionParam.Count > (224))
				{
					CollectionParam[224] = Param225;
				}
				if (CollectionParam.Count > (225))
				{
					CollectionParam[225] = Param226;
				}
				if (CollectionParam.Count > (226))
				{
					CollectionParam[226] = Param227;
				}
				if (CollectionParam.Count > (227))
				{
					CollectionParam[227] = Param228;
				}
				if (CollectionParam.Count > (228))
				{
					CollectionParam[228] = Param229;
				}
				if (CollectionParam.Count > (229))
				{
					CollectionParam[229] = Param230;
				}
				if (CollectionParam.Count > (230))
				{
					CollectionParam[230] = Param231;
				}
				if (CollectionParam.Count > (231))
				{
					CollectionParam[231] = Param232;
				}
				if (CollectionParam.Count > (232))
				{
					CollectionParam[232] = Param233;
				}
				if (CollectionParam.Count > (233))
				{
					CollectionParam[233] = Param234;
				}
				if (CollectionParam.Count > (234))
				{
					CollectionParam[234] = Param235;
				}
				if (CollectionParam.Count > (235))
				{
					CollectionParam[235] = Param236;
				}
				if (CollectionParam.Count > (236))
				{
					CollectionParam[236] = Param237;
				}
				if (CollectionParam.Count > (237))
				{
					CollectionParam[237] = Param238;
				}
				if (CollectionParam.Count > (238))
				{
					CollectionParam[238] = Param239;
				}
				if (CollectionParam.Count > (239))
				{
					CollectionParam[239] = Param240;
				}
				if (CollectionParam.Count > (240))
				{
					CollectionParam[240] = Param241;
				}
				if (CollectionParam.Count > (241))
				{
					CollectionParam[241] = Param242;
				}
				if (CollectionParam.Count > (242))
				{
					CollectionParam[242] = Param243;
				}
				if (CollectionParam.Count > (243))
				{
					CollectionParam[243] = Param244;
				}
				if (CollectionParam.Count > (244))
				{
					CollectionParam[244] = Param245;
				}
				if (CollectionParam.Count > (245))
				{
					CollectionParam[245] = Param246;
				}
				if (CollectionParam.Count > (246))
				{
					CollectionParam[246] = Param247;
				}
				if (CollectionParam.Count > (247))
				{
					CollectionParam[247] = Param248;
				}
				if (CollectionParam.Count > (248))
				{
					CollectionParam[248] = Param249;
				}
				if (CollectionParam.Count > (249))
				{
					CollectionParam[249] = Param250;
				}
				if (CollectionParam.Count > (250))
				{
					CollectionParam[250] = Param251;
				}
				if (CollectionParam.Count > (251))
				{
					CollectionParam[251] = Param252;
				}
				if (CollectionParam.Count > (252))
				{
					CollectionParam[252] = Param253;
				}
				if (CollectionParam.Count > (253))
				{
					CollectionParam[253] = Param254;
				}
				// Index 254 receives Param255.
				if (CollectionParam.Count > (254))
				{
					CollectionParam[254] = Param255;
				}
				if (CollectionParam.Count > (255))
				{
					CollectionParam[255] = Param256;
				}
				if (CollectionParam.Count > (256))
				{
					CollectionParam[256] = Param257;
				}
				if (CollectionParam.Count > (257))
				{
					CollectionParam[257] = Param258;
				}
				if (CollectionParam.Count > (258))
				{
					CollectionParam[258] = Param259;
				}
				if (CollectionParam.Count > (259))
				{
					CollectionParam[259] = Param260;
				}
				if (CollectionParam.Count > (260))
				{
					CollectionParam[260] = Param261;
				}
				if (CollectionParam.Count > (261))
				{
					CollectionParam[261] = Param262;
				}
				if (CollectionParam.Count > (262))
				{
					CollectionParam[262] = Param263;
				}
				if (CollectionParam.Count > (263))
				{
					CollectionParam[263] = Param264;
				}
				if (CollectionParam.Count > (264))
				{
					CollectionParam[264] = Param265;
				}
				if (CollectionParam.Count > (265))
				{
					CollectionParam[265] = Param266;
				}
				if (CollectionParam.Count > (266))
				{
					CollectionParam[266] = Param267;
				}
				if (CollectionParam.Count > (267))
				{
					CollectionParam[267] = Param268;
				}
				if (CollectionParam.Count > (268))
				{
					CollectionParam[268] = Param269;
				}
				if (CollectionParam.Count > (269))
				{
					CollectionParam[269] = Param270;
				}
				if (CollectionParam.Count > (270))
				{
					CollectionParam[270] = Param271;
				}
				if (CollectionParam.Count > (271))
				{
					CollectionParam[271] = Param272;
				}
				if (CollectionParam.Count > (272))
				{
					CollectionParam[272] = Param273;
				}
				if (CollectionParam.Count > (273))
				{
					CollectionParam[273] = Param274;
				}
				if (CollectionParam.Count > (274))
				{
					CollectionParam[274] = Param275;
				}
				if (CollectionParam.Count > (275))
				{
					CollectionParam[275] = Param276;
				}
				if (CollectionParam.Count > (276))
				{
					CollectionParam[276] = Param277;
				}
				if (CollectionParam.Count > (277))
				{
					CollectionParam[277] = Param278;
				}
				if (CollectionParam.Count > (278))
				{
					CollectionParam[278] = Param279;
				}
				if (CollectionParam.Count > (279))
				{
					CollectionParam[279] = Param280;
				}
				if (CollectionParam.Count > (280))
				{
					CollectionParam[280] = Param281;
				}
				if (CollectionParam.Count > (281))
				{
					CollectionParam[281] = Param282;
				}
				if (CollectionParam.Count > (282))
				{
					CollectionParam[282] = Param283;
				}
				if (CollectionParam.Count > (283))
				{
					CollectionParam[283] = Param284;
				}
				if (CollectionParam.Count > (284))
				{
					CollectionParam[284] = Param285;
				}
				if (CollectionParam.Count > (285))
				{
					CollectionParam[285] = Param286;
				}
				if (CollectionParam.Count > (286))
				{
					CollectionParam[286] = Param287;
				}
				if (CollectionParam.Count > (287))
				{
					CollectionParam[287] = Param288;
				}
				if (CollectionParam.Count > (288))
				{
					CollectionParam[288] = Param289;
				}
				if (CollectionParam.Count > (289))
				{
					CollectionParam[289] = Param290;
				}
				if (CollectionParam.Count > (290))
				{
					CollectionParam[290] = Param291;
				}
				if (CollectionParam.Count > (291))
				{
					CollectionParam[291] = Param292;
				}
				if (CollectionParam.Count > (292))
				{
					CollectionParam[292] = Param293;
				}
				if (CollectionParam.Count > (293))
				{
					CollectionParam[293] = Param294;
				}
				if (CollectionParam.Count > (294))
				{
					CollectionParam[294] = Param295;
				}
				if (CollectionParam.Count > (295))
				{
					CollectionParam[295] = Param296;
				}
				if (CollectionParam.Count > (296))
				{
					CollectionParam[296] = Param297;
				}
				if (CollectionParam.Count > (297))
				{
					CollectionParam[297] = Param298;
				}
				// Index 298 receives Param299. A collection with 300 or more entries keeps index
				// 299 and later unchanged.
				if (CollectionParam.Count > (298))
				{
					CollectionParam[298] = Param299;
				}


			
			}

			// The graph collection is handled separately; a null one is skipped while the string
			// copy above still happens.
			if (CollectionGraph != null)
			{
				// Index 0 receives ParamGraph1; with _ParamGraph null every graph entry written
				// here becomes string.Empty.
				if (CollectionGraph.Count > (0))
				{
					CollectionGraph[0] = ParamGraph1;
				}
				if (CollectionGraph.Count > (1))
				{
					CollectionGraph[1] = ParamGraph2;
				}
				if (CollectionGraph.Count > (2))
				{
					CollectionGraph[2] = ParamGraph3;
				}
				if (CollectionGraph.Count > (3))
				{
					CollectionGraph[3] = ParamGraph4;
				}
				if (CollectionGraph.Count > (4))
				{
					CollectionGraph[4] = ParamGraph5;
				}
				if (CollectionGraph.Count > (5))
				{
					CollectionGraph[5] = ParamGraph6;
				}
				if (CollectionGraph.Count > (6))
				{
					CollectionGraph[6] = ParamGraph7;
				}
				if (CollectionGraph.Count > (7))
				{
					CollectionGraph[7] = ParamGraph8;
				}
				if (CollectionGraph.Count > (8))
				{
					CollectionGraph[8] = ParamGraph9;
				}
				if (CollectionGraph.Count > (9))
				{
					CollectionGraph[9] = ParamGraph10;
				}
				if (CollectionGraph.Count > (10))
				{
					CollectionGraph[10] = ParamGraph11;
				}
				if (CollectionGraph.Count > (11))
				{
					CollectionGraph[11] = ParamGraph12;
				}
				if (CollectionGraph.Count > (12))
				{
					CollectionGraph[12] = ParamGraph13;
				}
				if (CollectionGraph.Count > (13))
				{
					CollectionGraph[13] = ParamGraph14;
				}
				if (CollectionGraph.Count > (14))
				{
					CollectionGraph[14] = ParamGraph15;
				}
				if (CollectionGraph.Count > (15))
				{
					CollectionGraph[15] = ParamGraph16;
				}
				if (CollectionGraph.Count > (16))
				{
					CollectionGraph[16] = ParamGraph17;
				}
				if (CollectionGraph.Count > (17))
				{
					CollectionGraph[17] = ParamGraph18;
				}
				if (CollectionGraph.Count > (18))
				{
					CollectionGraph[18] = ParamGraph19;
				}
				if (CollectionGraph.Count > (19))
				{
					CollectionGraph[19] = ParamGraph20;
				}
				if (CollectionGraph.Count > (20))
				{
					CollectionGraph[20] = ParamGraph21;
				}
				if (CollectionGraph.Count > (21))
				{
					CollectionGraph[21] = ParamGraph22;
				}
				if (CollectionGraph.Count > (22))
				{
					CollectionGraph[22] = ParamGraph23;
				}
				if (CollectionGraph.Count > (23))
				{
					CollectionGraph[23] = ParamGraph24;
				}
				if (CollectionGraph.Count > (24))
				{
					CollectionGraph[24] = ParamGraph25;
				}
				if (CollectionGraph.Count > (25))
				{
					CollectionGraph[25] = ParamGraph26;
				}
				if (CollectionGraph.Count > (26))
				{
					CollectionGraph[26] = ParamGraph27;
				}
				if (CollectionGraph.Count > (27))
				{
					CollectionGraph[27] = ParamGraph28;
				}
				// Index 28 receives ParamGraph29, the last graph value copied; graph entries from
				// index 29 on keep their old contents.
				if (CollectionGraph.Count > (28))
				{
					CollectionGraph[28] = ParamGraph29;
				}
			
				

			}
		}
		#endregion
	}
}
