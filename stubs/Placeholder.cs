namespace StandIn { public static class Placeholder { } }
