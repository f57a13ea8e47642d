// The ids of the app's resources, as Xamarin.Android's build writes them from aapt's.
namespace GartaNix
{
    public partial class Resource
    {
        public partial class Animation
        {
            public const int fadein = 2130771968;
            public const int fadeinq = 2130771969;
        }

        public partial class Color
        {
            public const int rowColor1 = 2130837504;
            public const int rowColor2 = 2130837505;
        }

        public partial class Drawable
        {
            public const int arrow = 2130903040;
            public const int arrow2 = 2130903041;
            public const int border = 2130903042;
            public const int border2 = 2130903043;
            public const int IconCIA = 2130903044;
        }

        public partial class Id
        {
            public const int AmountTry = 2130968576;
            public const int AmountUsd = 2130968577;
            public const int date1 = 2130968578;
            public const int DownArrow = 2130968579;
            public const int LastUpdate = 2130968580;
            public const int linearTop = 2130968581;
            public const int listView1 = 2130968582;
            public const int Rate = 2130968583;
            public const int RateTime = 2130968584;
            public const int Refresh = 2130968585;
            public const int tBuyRate = 2130968586;
            public const int tSaleRate = 2130968587;
            public const int txtAds = 2130968588;
            public const int Up = 2130968589;
            public const int UpArrow = 2130968590;
            public const int updaterates = 2130968591;
            public const int updaterates2 = 2130968592;
        }

        public partial class Layout
        {
            public const int activity_main = 2131034112;
            public const int row = 2131034113;
        }

        public partial class String
        {
            public const int app_name = 2131099648;
        }
    }
}
