/// <summary>
/// Build stage labels DEV through PROD, numbered 0 to 3 in rising order.
/// </summary>
public enum BUILD_ANALYTICS_FLAG
{
	DEV = 0,
	ALPHA = 1,
	BETA = 2,
	PROD = 3,
}
