#!/usr/bin/env python3
"""Stand-in for the vendor's portal and quote hosts (they can't be had here).

A small HTTP server on 127.0.0.1 that serves the wire formats of ../shared/DESIGN.md, every
answer computed from data/market.json and the request: company lists, news, EOD status, the
history archives (EOD, intraday, M1, MetaStock), per-symbol EOD files, and the realtime feeds.
History days are the days before today (Vietnam time); today's ticks are published a few at a
time, one more every --tick-seconds, so the realtime cursors have new candles to follow.
login.php is the licence server: it always refuses. check1person.php answers the newest
checksum that has checked in for the e-mail. plugin.dll is a placeholder file.

Usage: python3 portal.py [--port N] [--tick-seconds S] [--exit-with-stdin]; prints "listening <port>"
once ready. With --exit-with-stdin it stops when its standard input closes, i.e. with its caller.
"""
import argparse, datetime, io, json, os, struct, sys, threading, time, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs, quote, unquote

DATA = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "market.json"), encoding="utf-8"))
METRICS = ["BookValuePerShare", "ForwardEPS", "EPS", "EPSEstCurrentYear", "EPSEstNextYear", "EPSEstNextQuarter",
           "ProfitMargin", "ReturnOnAssets", "ReturnOnEquity"]
STARTED = time.time()
SESSIONS = {}
LOCK = threading.Lock()


def today():
    return (datetime.datetime.utcnow() + datetime.timedelta(hours=7)).date()


def history_days(symbol):
    rows = DATA["history"][symbol]
    return [(today() - datetime.timedelta(days=len(rows) - i), row) for i, row in enumerate(rows)]


def ymd(day):
    return day.strftime("%Y%m%d")


def mbf(value):
    """IEEE single -> 4-byte Microsoft Binary Format."""
    b = struct.pack("<f", value)
    exponent = ((b[3] & 0x7F) << 1) | (b[2] >> 7)
    if exponent == 0:
        return b"\0\0\0\0"
    return bytes([b[0], b[1], (b[3] & 0x80) | (b[2] & 0x7F), exponent + 2])


def price_file(fields, records):
    """Header record (bytes 2-3 = record count + 1), then the records, every field in MBF."""
    header = bytearray(fields * 4)
    header[2:4] = struct.pack("<H", len(records) + 1)
    return bytes(header) + b"".join(b"".join(mbf(v) for v in r) for r in records)


def metastock_date(day):
    return int(ymd(day)) - 19000000


def eod_records(symbol):
    return [[metastock_date(d), o, h, l, c, v, 0] for d, (o, h, l, c, v) in history_days(symbol)]


def split_tick(tick):
    t, p, v = tick.split("|")
    return t, float(p), float(v)


def intraday_records(day, ticks):
    return [[metastock_date(day), int(t), p, v] for t, p, v in map(split_tick, ticks)]


def minute_candles(ticks):
    """Ticks grouped by HHMM: [HHMM, open, high, low, close, volume]."""
    candles = {}
    for t, p, v in map(split_tick, ticks):
        c = candles.setdefault(t[:4], [t[:4], p, p, p, p, 0])
        c[2], c[3], c[4], c[5] = max(c[2], p), min(c[3], p), p, c[5] + v
    return [candles[k] for k in sorted(candles)]


def m1_records(day, ticks):
    return [[metastock_date(day), int(c[0]) * 100] + c[1:] for c in minute_candles(ticks)]


def published_ticks():
    """Today's ticks in time order, each with its sequence number; only those published so far."""
    ordered = sorted((t.split("|")[0], s, t) for s, ticks in DATA["ticks"]["today"].items() for t in ticks)
    shown = min(len(ordered), len(ordered) // 2 + int((time.time() - STARTED) / ARGS.tick_seconds))
    return [(i, s, t) for i, (_, s, t) in enumerate(ordered[:shown])]


def ticks_of(symbol):
    return [t for _, s, t in published_ticks() if s == symbol]


def master(records):
    """MetaStock MASTER: 53-byte header (count, highest file number), one 53-byte record per file."""
    out = bytearray(53)
    out[0], out[2] = len(records), max(r[0] for r in records)
    for number, name, fields, frame, first, last in records:
        r = bytearray(53)
        r[0], r[1], r[3], r[4] = number, 101, fields * 4, fields
        r[7:23] = name.encode("ascii").ljust(16)[:16]
        r[25:29], r[29:33] = mbf(first), mbf(last)
        r[33] = ord(frame)
        r[36:50] = name.encode("ascii").ljust(14)[:14]
        out += r
    return bytes(out)


def vendor_name(symbol):
    return DATA["vendorNames"].get(symbol, symbol)


def archive(kind):
    buffer = io.BytesIO()
    yesterday = today() - datetime.timedelta(days=1)
    with zipfile.ZipFile(buffer, "w", zipfile.ZIP_DEFLATED) as z:
        symbols = sorted(DATA["history"])
        if kind == "eod":
            for s in symbols:
                z.writestr("eod/%s.MWD" % s, price_file(7, eod_records(s)))
        elif kind == "intraday":
            for s, ticks in DATA["ticks"]["yesterday"].items():
                z.writestr("intraday/%s.DAT" % s, price_file(4, intraday_records(yesterday, ticks)))
        elif kind == "m1":
            for s, ticks in DATA["ticks"]["yesterday"].items():
                z.writestr("m1/%s.DAT" % s, price_file(7, m1_records(yesterday, ticks)))
        elif kind == "metastock":
            eod, intraday = [], []
            for n, s in enumerate(symbols, 1):
                rows = eod_records(s)
                z.writestr("MetaStock/EOD/F%d.DAT" % n, price_file(7, rows))
                eod.append((n, vendor_name(s), 7, "D", rows[0][0], rows[-1][0]))
                ticks = intraday_records(yesterday, DATA["ticks"]["yesterday"][s])
                z.writestr("MetaStock/Intraday/F%d.DAT" % n, price_file(4, ticks))
                intraday.append((n, vendor_name(s), 4, "I", ticks[0][0], ticks[-1][0]))
            z.writestr("MetaStock/EOD/MASTER", master(eod))
            z.writestr("MetaStock/Intraday/MASTER", master(intraday))
    return buffer.getvalue()


def stock_list():
    data = [dict({m: "0" for m in METRICS}, **{k: str(v) for k, v in s.items()}) for s in DATA["stocks"]]
    return {"totalCount": len(data), "data": data}


def news():
    now = datetime.datetime.utcnow() + datetime.timedelta(hours=7)
    items = sorted(DATA["news"], key=lambda n: n["hoursAgo"])
    return {"data": [{"title": n["title"], "slug": n["slug"],
                      "create_at": (now - datetime.timedelta(hours=n["hoursAgo"])).strftime("%d/%m/%Y %H:%M")} for n in items]}


def eod_status(base):
    rows = []
    for s in sorted(DATA["history"]):
        day, row = history_days(s)[-1]
        rows.append("%s|%s|%s|%smwd/%s.MWD" % (s, ymd(day), row[3], base, quote(s)))
    return ";".join(rows)


def eod_realtime(cursor):
    published = published_ticks()
    changed = sorted({s for i, s, _ in published if i >= cursor})
    data = []
    for s in changed:
        prices = [split_tick(t)[1] for t in ticks_of(s)]
        volume = sum(split_tick(t)[2] for t in ticks_of(s))
        data.append({"symbol": vendor_name(s), "open": prices[0], "high": max(prices), "low": min(prices),
                     "close": prices[-1], "volume": int(volume)})
    return {"next": len(published), "date": ymd(today()), "data": data}


def realtime(after, minute):
    data = {}
    for s in DATA["ticks"]["today"]:
        if minute:
            candles = ["|".join([c[0]] + [("%f" % v).rstrip("0").rstrip(".") for v in c[1:]])
                       for c in minute_candles(ticks_of(s)) if int(c[0]) >= after]
        else:
            candles = [t for t in ticks_of(s) if int(t.split("|")[0]) >= after]
        if candles:
            data[s] = candles
    return {"date": ymd(today()), "data": data}


def check_in(email, checksum):
    with LOCK:
        known = SESSIONS.setdefault(email, [])
        if checksum and checksum not in known:
            known.append(checksum)
        return known[-1] if known else ""


class Portal(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        name = unquote(url.path.rsplit("/", 1)[-1])
        base = "http://%s/datafeed/" % self.headers["Host"]
        time_arg = lambda: int(q.get("time", "0") or 0)
        routes = {
            "cache.php": lambda: "|".join(base + "archive/%s.zip" % k for k in ("eod", "intraday", "metastock", "m1")),
            "endpoint.php": lambda: "|".join([base + "get_stock_data.php", "", "", base + "get_index_commodities_data.php",
                                              base + "chungquyen", base + "phaisinh", base + "get_news.php",
                                              base + "intraday_select.php?time={0}", "", base + "get_eod_status.php", "",
                                              base + "eod_select.php?time={0}", base + "market", base + "m1_select.php?time={0}"]),
            "get_stock_data.php": lambda: stock_list(),
            "get_index_commodities_data.php": lambda: {"totalCount": len(DATA["commodities"]),
                                                       "data": [{k: str(v) for k, v in c.items()} for c in DATA["commodities"]]},
            "chungquyen": lambda: ",".join(DATA["warrants"]),
            "phaisinh": lambda: ",".join(DATA["futures"]),
            "market": lambda: "|".join(DATA["markets"]),
            "get_news.php": news,
            "get_eod_status.php": lambda: eod_status(base),
            "eod_select.php": lambda: eod_realtime(time_arg()),
            "intraday_select.php": lambda: realtime(time_arg(), False),
            "m1_select.php": lambda: realtime(time_arg(), True),
            "login.php": lambda: "Máy chủ bản quyền từ chối đăng nhập: tài khoản chưa được kích hoạt.",
            "check1person.php": lambda: check_in(q.get("email", ""), q.get("checksum", "")),
            "plugin.dll": lambda: b"RenneBex AmiBroker plugin placeholder\n",
        }
        if url.path.endswith(".zip") and "/archive/" in url.path:
            body = archive(name[:-4])
        elif url.path.endswith(".MWD") and "/mwd/" in url.path and name[:-4] in DATA["history"]:
            body = price_file(7, eod_records(name[:-4]))
        elif name in routes:
            body = routes[name]()
        else:
            self.send_error(404)
            return
        if isinstance(body, (dict, list)):
            body = json.dumps(body, ensure_ascii=False)
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        sys.stderr.write("portal: " + (format % args) + "\n")


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--tick-seconds", type=float, default=2)
    parser.add_argument("--exit-with-stdin", action="store_true")
    ARGS = parser.parse_args()
    if ARGS.exit_with_stdin:
        threading.Thread(target=lambda: (sys.stdin.read(), os._exit(0)), daemon=True).start()
    server = ThreadingHTTPServer(("127.0.0.1", ARGS.port), Portal)
    print("listening %d" % server.server_address[1], flush=True)
    server.serve_forever()
